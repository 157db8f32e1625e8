using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts the data value to its upper case string representation.
///     Returns <see langword="null" /> if the data value is <see langword="null" />.
/// </summary>
public class ToUpperDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="ToUpperDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "toUpper";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.ToUpperDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // The invariant culture keeps the result independent of the machine's locale.
        return newValue?.ToString()?.ToUpperInvariant();
    }
}
