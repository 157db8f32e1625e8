using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Base64 encodes the new data value, if they are of a valid <see cref="DataFieldType" />, otherwise returns the
///     original data value.
/// </summary>
public class Base64EncodeDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="Base64EncodeDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "base64encode";

    /// <summary>
    ///     Initializes a <see cref="Base64EncodeDataConversion" /> object.
    /// </summary>
    public Base64EncodeDataConversion()
    {
        // The single parameter is read as a boolean; when true the input is parsed as hex before
        // encoding, otherwise its UTF-8 bytes are encoded.
        Parameters = [
            false.ToString()
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.Base64EncodeDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        var data = newValue?.ToString();

        // A null input yields null, while an empty string encodes to an empty Base64 string.
        if (data is null)
            return null;

        byte[] binData;

        // In hex mode an input that is not valid hex makes the parse throw, and the exception is
        // not caught here.
        if (AsHexString())
            binData = ConvertBackport.FromHexString(data);
        else
            binData = System.Text.Encoding.UTF8.GetBytes(data);
        return System.Convert.ToBase64String(binData);
    }

    private bool AsHexString()
    {
        return GetParameterAsBool(0, false);
    }
}
