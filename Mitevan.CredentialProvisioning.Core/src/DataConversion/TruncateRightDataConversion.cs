using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Return the data value right truncated to a specific length
///     If the data value is not of a valid <see cref="DataFieldType" /> the conversion is ignored. The original value is
///     returned unmodified.
/// </summary>
public class TruncateRightDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="TruncateRightDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "truncateRight";

    /// <summary>
    ///     Initializes a <see cref="TruncateRightDataConversion" /> object.
    /// </summary>
    public TruncateRightDataConversion()
    {
        // The single parameter is the length to keep from the start of the value.
        Parameters = [
            "0"
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.TruncateRightDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        // A null value becomes empty rather than null.
        var val = newValue?.ToString() ?? string.Empty;
        var tmp = val;
        var len = GetTruncateLength();

        // Shorter values pass through unchanged, for example "ABCDEF" with 4 gives "ABCD" and "AB"
        // stays "AB". A negative length makes the range throw.
        if (tmp.Length >= len) tmp = tmp[..len];
        return tmp;
    }

    private int GetTruncateLength()
    {
        return GetParameterAsInt(0, 0);
    }
}
