using System.Linq;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Inverses the hex string bytes order. Returns <see langword="null" /> if it fails or if
///     data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class InverseHexStringDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="InverseHexStringDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "inverseHexString";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.InverseHexStringDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        string? converted = null;
        var data = newValue?.ToString();

        // Null or empty input returns null.
        if (!string.IsNullOrEmpty(data))
            try
            {
                // The hex string is reversed byte by byte, not character by character: "0A1B2C"
                // becomes "2C1B0A".
                converted = ConvertBackport.ToHexString(Enumerable.Reverse(ConvertBackport.FromHexString(data)).ToArray());
            }
            catch
            {
                converted = null;
            }

        return converted;
    }
}
