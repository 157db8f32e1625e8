using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Converts the data value to its lower case string representation.
///     Returns <see langword="null" /> if the data value is <see langword="null" />.
/// </summary>
public class ToLowerDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="ToLowerDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "toLower";

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.ToLowerDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // The invariant culture keeps the result independent of the machine's locale.
        return newValue?.ToString()?.ToLowerInvariant();
    }
}
