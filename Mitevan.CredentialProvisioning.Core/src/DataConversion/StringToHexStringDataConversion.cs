using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts a standard string to a hex string. Returns <see langword="null" /> if it fails or if
///     data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class StringToHexStringDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="StringToHexStringDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "strtohexstr";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.StringToHexStringDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        var val = newValue?.ToString();

        // Only null returns null; an empty string produces an empty hex string.
        if (val is null)
            return null;

        // The text is encoded as UTF-8, so a character outside ASCII yields more than two hex
        // digits, for example "é" gives four.
        return ConvertBackport.ToHexString(System.Text.Encoding.UTF8.GetBytes(val));
    }
}
