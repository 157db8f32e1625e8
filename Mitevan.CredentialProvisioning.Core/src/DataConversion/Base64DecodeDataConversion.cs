using System.Text;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
/// Represents a data conversion that decodes a base64 string.
/// </summary>
public class Base64DecodeDataConversion : FieldDataConversion
{
    /// <summary>
    /// Gets the name of this type of conversion.
    /// </summary>
    [JsonIgnore]
    public override string Name => Resources.Base64DecodeDataConversion;

    /// <summary>
    /// Gets the discriminator for this type of conversion.
    /// </summary>
    public const string DISCRIMINATOR = "base64decode";

    /// <summary>
    /// Initializes a new instance of the <see cref="Base64DecodeDataConversion"/> class.
    /// </summary>
    public Base64DecodeDataConversion()
    {
        // Base64 to UTF-8 text by default
        Parameters = [ false.ToString() ];
    }

    /// <inheritdoc/>
    public override object Convert(object oldValue, object newValue)
    {
        // A null input gives null; any other value is turned into text through ToString before
        // decoding.
        var text = newValue?.ToString();
        if (text is null)
        {
            return null;
        }
        // Invalid base64 throws FormatException here; it is not caught.
        var bytes = System.Convert.FromBase64String(text);
        // FromBase64String returns an array rather than null, so this branch does not run for
        // valid input.
        if (bytes is null)
        {
            return null;
        }
        // Example: "SGk=" decodes to bytes 48 69, giving "Hi" as UTF-8 text, or the hex form of
        // those bytes when parameter 0 is true.
        return AsHexString() ? ConvertBackport.ToHexString(bytes) : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Reads parameter 0, which the constructor sets to false by default.
    /// </summary>
    private bool AsHexString()
    {
        // Parameter 0, default false
        return GetParameterAsBool(0);
    }
}
