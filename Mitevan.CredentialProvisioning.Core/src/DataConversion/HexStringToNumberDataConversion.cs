using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts a hex string in number. Returns the number or zero if conversion was impossible.
/// </summary>
public class HexStringToNumberDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="HexStringToNumberDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "hexStringToNumber";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.HexStringToNumberDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        var output = 0L;
        var val = newValue?.ToString();

        // Null, empty or non-hex input gives zero.
        if (!string.IsNullOrEmpty(val))
            try
            {
                output = System.Convert.ToInt64(val, 16);
            }
            catch (FormatException)
            {
            }

        return output;
    }
}
