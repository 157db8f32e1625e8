/*
 * Turns a biometric fragment template into credential data fields. Each entry of the serialized
 * JSON's "captures" array yields one string field that the client may update, named by its
 * fieldName. A capture whose "$type" is exactly "Webcam" (case-sensitive) is rendered as an image.
 * Empty content or a missing captures array gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class BiometricFragmentTemplateDescriptorService : CredentialFragmentTemplateDescriptorService
    {
        public override CredentialDataField[] GenerateFields(CredentialFragmentTemplate template)
        {
            if (string.IsNullOrEmpty(template?.SerializedContent))
                return Array.Empty<CredentialDataField>();

            JsonNode node = JsonSerializer.Deserialize<JsonNode>(template.SerializedContent);
            JsonArray captures = node?["captures"]?.AsArray();
            if (captures == null)
                return Array.Empty<CredentialDataField>();

            List<CredentialDataField> fields = new List<CredentialDataField>();
            for (int i = 0; i < captures.Count; i++)
            {
                var capture = captures[i];
                // A missing or null fieldName falls back to the index, e.g. BioData_2 for the
                // third capture; an explicit empty string is not replaced and is skipped below.
                string fieldName = capture?["fieldName"]?.GetValue<string>() ?? $"BioData_{i}";
                if (string.IsNullOrEmpty(fieldName))
                    continue;

                var field = new CredentialDataField
                {
                    Name = fieldName,
                    DataType = DataFieldType.String,
                    AllowUpdateByClient = true
                };

                if (capture?["$type"]?.GetValue<string>() == "Webcam")
                    field.OverrideRendering = "image";

                fields.Add(field);
            }

            return fields.ToArray();
        }
    }
}
