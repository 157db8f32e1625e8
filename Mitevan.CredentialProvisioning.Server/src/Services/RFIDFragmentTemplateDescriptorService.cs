/*
 * Walks the JSON of an RFID credential fragment template and collects the data fields its services
 * need, returning a flat list of named, typed fields. GenerateFields parses the template and
 * starts at the firstAction node. GetFieldsFromAction and GetFieldsFromActions recurse through
 * each action's services and through the actions it calls, while GetFieldsFromServices maps each
 * service's $type to fields. All results go into one shared list through AddField, which drops
 * blank names and names already present, so the first occurrence in traversal order wins.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Mitevan.CredentialProvisioning.Server.Services;

#pragma warning disable CS1591 // XML documentation comment missing


public class RFIDFragmentTemplateDescriptorService : CredentialFragmentTemplateDescriptorService
{
    /// <summary>
    /// Fixed for this descriptor and not read from any template.
    /// </summary>
    public override bool UseKeys => true;

    public override CredentialDataField[] GenerateFields(CredentialFragmentTemplate template)
    {
        // A null template or empty content yields an empty array without parsing; invalid JSON in
        // non-empty content is not caught here and surfaces as the serializer's exception.
        if (string.IsNullOrEmpty(template?.SerializedContent))
            return [];

        var jsonObject = JsonSerializer.Deserialize<JsonNode>(template.SerializedContent);
        var result = new List<CredentialDataField>();
        // Only the tree under firstAction is scanned; if that key is missing, action is null and
        // the result stays empty.
        var action = jsonObject?["firstAction"];

        GetFieldsFromAction(action, result);

        return result.ToArray();
    }

    /// <summary>
    /// Traversal order decides which duplicate wins: servicesBefore, then servicesAfter, then the
    /// onSuccess call actions, then the onFailure ones, each explored depth-first. A key that holds
    /// something other than an array makes AsArray throw.
    /// </summary>
    private void GetFieldsFromAction(JsonNode? action, List<CredentialDataField> datafields)
    {
        if (action is null)
            return;

        GetFieldsFromServices(action["servicesBefore"]?.AsArray(), datafields);
        GetFieldsFromServices(action["servicesAfter"]?.AsArray(), datafields);
        GetFieldsFromActions(action["onSuccess"]?["callActions"]?.AsArray(), datafields);
        GetFieldsFromActions(action["onFailure"]?["callActions"]?.AsArray(), datafields);
    }

    /// <summary>
    /// Each called action is a full action node, so recursion depth follows the nesting in the
    /// JSON; null entries stop at GetFieldsFromAction's null check.
    /// </summary>
    private void GetFieldsFromActions(JsonArray? actions, List<CredentialDataField> datafields)
    {
        if (actions is null)
            return;

        foreach (var callAction in actions)
            GetFieldsFromAction(callAction, datafields);
    }

    private void GetFieldsFromServices(JsonArray? services, List<CredentialDataField> datafields)
    {
        if (services is null)
            return;

        foreach (var service in services)
        {
            // The $type selects a case below, and a missing or unlisted $type adds nothing. The
            // optional fieldNamePrefix is prepended to every name, e.g. prefix Badge with CSN
            // gives BadgeCSN.
            var serviceType = service?["$type"]?.GetValue<string>();
            var fieldPrefix = service?["fieldNamePrefix"]?.GetValue<string>() ?? string.Empty;

            switch (serviceType)
            {
                case "CardSerialNumberService":
                    // The card serial number is the only field here marked as updatable by the
                    // client.
                    AddField(datafields, fieldPrefix + "CSN", DataFieldType.String, null, true);
                    break;

                case "PrepareAccessControlDataService":
                // Prepare and parse services read the same formatDefinition, so they produce the
                // same fields.
                case "ParseAccessControlDataService":
                {
                    var formatDefinition = service?["formatDefinition"];
                    if (formatDefinition is null)
                        continue;

                    var format = formatDefinition["$type"]?.GetValue<string>()?.ToLowerInvariant();
                    // Format names compare case-insensitively; any non-custom format, including
                    // one with no $type, exposes a single numeric Uid field.
                    if (format != "custom")
                    {
                        AddField(datafields, fieldPrefix + "Uid", DataFieldType.Number);
                        continue;
                    }

                    // Custom formats expose fields defined by the user.
                    var fields = formatDefinition["fields"]?.AsArray();
                    if (fields is null)
                        continue;

                    foreach (var field in fields)
                    {
                        // Custom fields with no name are skipped.
                        var name = field?["name"]?.GetValue<string>();
                        if (string.IsNullOrEmpty(name))
                            continue;

                        // An unknown or missing type gives a null dataType, and the field is
                        // skipped.
                        var type = field?["$type"]?.GetValue<string>()?.ToLowerInvariant();
                        var dataType = type switch
                        {
                            "string" => DataFieldType.String,
                            "number" => DataFieldType.Number,
                            "binary" => DataFieldType.Binary,
                            _ => (DataFieldType?)null
                        };

                        if (dataType is null)
                            continue;

                        var isFixedField = field?["isFixedField"]?.GetValue<bool>();
                        // Fields with isFixedField true are not exposed; a missing flag counts as
                        // false.
                        if (isFixedField == true)
                            continue;

                        // Expose the default value declared by the format definition.
                        string? defValue = null;
                        // The default is stored as text: string and binary values are read as JSON
                        // strings, and numbers are read as ulong and formatted, e.g. 42 becomes
                        // "42". A value whose JSON kind does not fit the declared type makes
                        // GetValue throw.
                        var valueNode = field?["value"];
                        if (valueNode is not null && dataType is not null)
                        {
                            switch (dataType.Value)
                            {
                                case DataFieldType.String:
                                case DataFieldType.Binary:
                                    defValue = valueNode.GetValue<string>();
                                    break;
                                case DataFieldType.Number:
                                {
                                    var n = valueNode.GetValue<ulong>();
                                    defValue = n.ToString();
                                    break;
                                }
                            }
                        }

                        AddField(datafields, fieldPrefix + name, dataType.Value, defValue);
                    }

                    continue;
                }

                case "PrepareBiometricDataService":
                {
                    // Each of the five keys is optional and adds a field only when its value is
                    // non-empty: the card id as Number, the username as String, and the three
                    // finger fields as Binary.
                    var cardIdField = service?["cardIdField"]?.GetValue<string>();
                    if (!string.IsNullOrEmpty(cardIdField))
                        AddField(datafields, fieldPrefix + cardIdField, DataFieldType.Number);

                    var username = service?["usernameField"]?.GetValue<string>();
                    if (!string.IsNullOrEmpty(username))
                        AddField(datafields, fieldPrefix + username, DataFieldType.String);

                    var finger1 = service?["finger1Field"]?.GetValue<string>();
                    if (!string.IsNullOrEmpty(finger1))
                        AddField(datafields, fieldPrefix + finger1, DataFieldType.Binary);

                    var finger2 = service?["finger2Field"]?.GetValue<string>();
                    if (!string.IsNullOrEmpty(finger2))
                        AddField(datafields, fieldPrefix + finger2, DataFieldType.Binary);

                    var duressFinger = service?["duressFingerField"]?.GetValue<string>();
                    if (!string.IsNullOrEmpty(duressFinger))
                        AddField(datafields, fieldPrefix + duressFinger, DataFieldType.Binary);

                    continue;
                }

                // NDEF message services add no fields.
                case "PrepareNdefMessageDataService":
                    continue;
            }
        }
    }

    /// <summary>
    /// Names are compared in lower case, so CSN and csn count as one field, and the one added first
    /// keeps its type, default and client-update flag. Each insert scans the whole list.
    /// </summary>
    private void AddField(List<CredentialDataField> datafields, string fieldName, DataFieldType fieldType, string? defaultValue = null, bool allowClientUpdate = false)
    {
        if (string.IsNullOrEmpty(fieldName))
            return;

        if (datafields.Any(f => f.Name.ToLowerInvariant() == fieldName.ToLowerInvariant()))
            return;

        datafields.Add(new CredentialDataField
        {
            Name = fieldName,
            DataType = fieldType,
            DefaultValue = defaultValue,
            AllowUpdateByClient = allowClientUpdate
        });
    }
}
#pragma warning restore CS1591 // XML documentation comment missing
