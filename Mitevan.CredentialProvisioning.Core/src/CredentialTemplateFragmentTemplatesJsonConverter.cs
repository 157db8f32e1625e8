/*
 * Converts a credential template's fragment template list to and from JSON, accepting two element
 * shapes on input. An element with a non-empty FragmentTemplateId is read as a link object. Any
 * other element is read as a fragment template and wrapped in a new link with no overridden
 * parameters. Output is always the link form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

public sealed class CredentialTemplateFragmentTemplatesJsonConverter
        : JsonConverter<ICollection<CredentialTemplateFragmentTemplate>?>
{
    public override ICollection<CredentialTemplateFragmentTemplate>? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A JSON null yields a null collection, not an empty one.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        using JsonDocument document = JsonDocument.ParseValue(ref reader);

        if (document.RootElement.ValueKind != JsonValueKind.Array)
        {
            throw new JsonException("CredentialTemplate.FragmentTemplates must be an array.");
        }

        List<CredentialTemplateFragmentTemplate> result = [];

        foreach (JsonElement element in document.RootElement.EnumerateArray())
        {
            // Names are matched ignoring case, so camelCase input is recognised.
            if (HasNonEmptyProperty(element, nameof(CredentialTemplateFragmentTemplate.FragmentTemplateId)))
            {
                CredentialTemplateFragmentTemplate? ctft =
                    JsonSerializer.Deserialize<CredentialTemplateFragmentTemplate>(
                        element.GetRawText(), options);

                if (ctft != null)
                {
                    result.Add(ctft);
                }

                continue;
            }

            CredentialFragmentTemplate? cft =
                JsonSerializer.Deserialize<CredentialFragmentTemplate>(element.GetRawText(), options);

            if (cft != null)
            {
                // The wrapper gets a random Id, Priority 0, no credential template identifier and
                // the fragment template's own update time.
                result.Add(new CredentialTemplateFragmentTemplate
                {
                    Id = Guid.NewGuid(),
                    FragmentTemplateId = cft.Id,
                    FragmentTemplate = cft,
                    LastUpdate = cft.LastUpdate
                });
            }
        }

        return result;
    }

    public override void Write(
        Utf8JsonWriter writer,
        ICollection<CredentialTemplateFragmentTemplate> value,
        JsonSerializerOptions options)
    {
        // Because written links carry FragmentTemplateId, reading this output takes the link path
        // again.
        JsonSerializer.Serialize(writer, value.ToArray(), options);
    }

    private static bool HasNonEmptyProperty(
        JsonElement element,
        string propertyName)
    {
        // Each array element must be a JSON object, since EnumerateObject throws for any other
        // kind.
        foreach (JsonProperty property in element.EnumerateObject())
        {
            if (!string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The first matching property decides; a null or non-string value counts as empty, and
            // a string that is not a GUID makes GetGuid throw.
            return property.Value.ValueKind == JsonValueKind.String &&
                    property.Value.GetGuid() != Guid.Empty;
        }

        return false;
    }
}
