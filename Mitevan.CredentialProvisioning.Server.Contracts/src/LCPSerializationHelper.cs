/*
 * Builds JSON options with case-insensitive property names and enums written as camelCase strings,
 * while integer enum values are still accepted on read.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Contracts;

public static class LCPSerializationHelper
{
    public static JsonSerializerOptions CreateSerializerOptions()
    {
        // A fresh instance is returned on every call, so a caller may modify it without affecting
        // others.
        return new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters =
            {
                // allow string <-> enum
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true)
            },
            MaxDepth = 64
        };
    }
}
