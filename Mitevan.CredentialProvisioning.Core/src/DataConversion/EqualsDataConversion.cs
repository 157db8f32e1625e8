using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Checks is the new data value is equal to a specific value and throws if it is right, wrong or if data value is not
///     of a valid <see cref="DataFieldType" />.
/// </summary>
public class EqualsDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="EqualsDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "equals";

    /// <summary>
    ///     Initializes a <see cref="EqualsDataConversion" /> object.
    /// </summary>
    public EqualsDataConversion()
    {
        // Parameter 0 is the value to compare with and parameter 1 decides whether equality or
        // inequality is the failing case.
        Parameters = [
            string.Empty,
            true.ToString()
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.EqualsDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // A null input is compared as an empty string, so it matches an empty comparer.
        var data = newValue?.ToString() ?? string.Empty;

        // The comparison is ordinal and case-sensitive.
        if (data == GetComparer())
        {
            // With the flag true a match throws; with it false any mismatch throws. Either way the
            // input passes through unchanged.
            if (ThrowIfEquals())
                throw new Exception("Data value condition failed.");
        }
        else if (!ThrowIfEquals())
        {
            throw new Exception("Data value condition failed.");
        }

        return newValue;
    }

    private string GetComparer()
    {
        return GetParameterAsString(0, "");
    }

    private bool ThrowIfEquals()
    {
        return GetParameterAsBool(1, false);
    }
}
