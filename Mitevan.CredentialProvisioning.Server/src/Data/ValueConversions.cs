using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Mitevan.CredentialProvisioning.Server.Data;

/// <summary>
/// Stores a string array as its JSON text.
/// </summary>
public class StringArrayConverter() : ValueConverter<string[], string>(
    v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
    s => JsonSerializer.Deserialize<string[]>(s, (JsonSerializerOptions?)null) ?? Array.Empty<string>());

/// <summary>
/// Compares string arrays element by element, so changing one element is detected.
/// </summary>
public class StringArrayComparer() : ValueComparer<string[]>(
    (a, b) => a == null ? b == null : b != null && a.SequenceEqual(b),
    v => v == null ? 0 : v.Aggregate(0, (hash, s) => HashCode.Combine(hash, s)),
    v => v == null ? null! : v.ToArray());

public static class PropertyBuilderJsonExtensions
{
    /// <summary>
    /// Stores the property as its JSON text; changes are detected by comparing the JSON.
    /// </summary>
    public static PropertyBuilder<T> HasJsonConversion<T>(this PropertyBuilder<T> builder)
    {
        builder.HasConversion(
            new ValueConverter<T, string>(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                s => JsonSerializer.Deserialize<T>(s, (JsonSerializerOptions?)null)!),
            new ValueComparer<T>(
                (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions?)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions?)null),
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null).GetHashCode(),
                v => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(v, (JsonSerializerOptions?)null), (JsonSerializerOptions?)null)!));
        return builder;
    }
}
