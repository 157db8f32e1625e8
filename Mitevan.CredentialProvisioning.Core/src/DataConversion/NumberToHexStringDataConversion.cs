using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts a number in hex string. Returns <see langword="null" /> if it fails or if
///     data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class NumberToHexStringDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="NumberToHexStringDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "numberToHex";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.NumberToHexStringDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        string? output = null;
        long val;

        // Only text that parses as a long is converted; anything else returns null.
        if (long.TryParse(newValue?.ToString(), out val))
            output = val.ToString("x2");

        return output;
    }
}
