using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Pad the data value to right, if its length is smaller than specified, with a fixed character.
///     Add nothing if the data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class PadRightDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="PadRightDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "padRight";

    /// <summary>
    ///     Initializes a <see cref="PadRightDataConversion" /> object.
    /// </summary>
    public PadRightDataConversion()
    {
        // Parameter 0 is the target length and parameter 1 the pad character.
        Parameters = [
            "0",
            "0"
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.PadRightDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // A null value is treated as empty, so with length 3 and pad 'X' it becomes "XXX".
        var val = newValue?.ToString() ?? string.Empty;
        var tmp = val;
        var len = GetPadLength();

        // Longer values pass through unchanged, for example "ABCD" with length 2 stays "ABCD".
        if (len > tmp.Length) tmp = val.PadRight(len, GetPadChar());
        return tmp;
    }

    private int GetPadLength()
    {
        return GetParameterAsInt(0, 0);
    }

    private char GetPadChar()
    {
        return GetParameterAsChar(1, '0');
    }
}
