/*
 * Derives a credential template's data fields from its print-layout JSON: each entry in
 * sides.front.fields with a non-empty name becomes a Text field of that name.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class PrintFragmentTemplateDescriptorService : CredentialFragmentTemplateDescriptorService
{
    public override CredentialDataField[] GenerateFields(CredentialFragmentTemplate? template)
    {
        // A null template or empty content gives no fields.
        if (string.IsNullOrEmpty(template?.SerializedContent))
            return [];

        var printRoot = JsonSerializer.Deserialize<JsonNode>(template.SerializedContent);

        // A missing level anywhere on this path gives no fields.
        var fields = printRoot?["sides"]?["front"]?["fields"];
        if (fields is null)
            return [];

        var result = new List<CredentialDataField>();

        // For fields [{"name":"FirstName"},{"name":""},{"size":3}], only FirstName is produced,
        // and fields keep the array's order.
        foreach (var item in fields.AsArray())
        {
            var name = item?["name"]?.GetValue<string>();
            if (!string.IsNullOrEmpty(name))
            {
                result.Add(new CredentialDataField
                {
                    Name = name,
                    DataType = DataFieldType.Text
                });
            }
        }

        return result.ToArray();
    }
}
