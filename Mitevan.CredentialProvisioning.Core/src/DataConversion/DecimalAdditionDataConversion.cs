using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Add a decimal number to data value if it can be parsed as a number, otherwise returns zero.
/// </summary>
public class DecimalAdditionDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="DecimalAdditionDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "decimalAddition";

    /// <summary>
    ///     Initializes a <see cref="DecimalAdditionDataConversion" /> object.
    /// </summary>
    public DecimalAdditionDataConversion()
    {
        // The single parameter is the amount to add and defaults to zero.
        Parameters = [
            "0"
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.DecimalAdditionDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // Unparsable or null input returns zero rather than null, for example "abc" gives 0 while
        // "41" with parameter 1 gives 42.
        long result = 0;

        if (long.TryParse(newValue?.ToString(), out result))
            result += GetNumber();

        return result;
    }

    private int GetNumber()
    {
        return GetParameterAsInt(0, 0);
    }
}
