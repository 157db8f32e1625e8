using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Concatenain the old data value with the new data value if they are of a valid <see cref="DataFieldType" /> otherwise
///     returns the new data value.
/// </summary>
public class ConcatDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="ConcatDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "concat";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.ConcatDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // A null old value counts as empty, so the result is never null; null and null give an
        // empty string.
        var result = oldValue?.ToString() ?? string.Empty;

        // A null new value leaves the old value unchanged, for example "AB" and null give "AB".
        if (newValue != null) result += newValue.ToString();
        return result;
    }
}
