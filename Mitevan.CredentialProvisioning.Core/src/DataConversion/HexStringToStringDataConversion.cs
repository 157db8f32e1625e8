using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts a hex string to a standard string. Returns <see langword="null" /> if it fails or if
///     data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class HexStringToStringDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="HexStringToStringDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "hexstrtostr";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.HexStringToStringDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        var data = newValue?.ToString();

        // Null and invalid hex return null, and bytes that are not valid UTF-8 decode to
        // replacement characters.
        if (data is null)
            return null;

        try
        {
            return System.Text.Encoding.UTF8.GetString(ConvertBackport.FromHexString(data));
        }
        catch (System.FormatException)
        {
            return null;
        }
    }
}
