using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Pad the data value to left, if its length is smaller than specified, with a fixed character.
///     Add nothing if the data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class PadLeftDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="PadLeftDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "padLeft";

    /// <summary>
    ///     Initializes a <see cref="PadLeftDataConversion" /> object.
    /// </summary>
    public PadLeftDataConversion()
    {
        // Parameter 0 is the target length and parameter 1 the pad character.
        Parameters = [
            "0",
            "0"
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.PadLeftDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // A null value is treated as empty, so with length 4 and pad '0' it becomes "0000".
        var val = newValue?.ToString() ?? string.Empty;
        var tmp = val;
        var len = GetPadLength();

        // Values already at or beyond the target length are returned unchanged; they are never
        // truncated.
        if (len > tmp.Length) tmp = val.PadLeft(len, GetPadChar());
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
