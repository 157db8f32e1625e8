using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Returns an substring of the data value starting with the specified index and with the specified
///     length. Returns <see langword="null" /> if an unhandled exception occur.
///     Returns <see langword="null" /> if the data value is not of a valid <see cref="DataFieldType" />.
/// </summary>
public class SubStringDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="SubStringDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "subString";

    /// <summary>
    ///     Initializes a <see cref="SubStringDataConversion" /> object.
    /// </summary>
    public SubStringDataConversion()
    {
        // Parameter 0 is the start index and parameter 1 the length; an empty length falls back to
        // -1, meaning the rest of the string.
        Parameters = [
            "0",
            string.Empty
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.SubStringDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        string? result = null;
        var val = newValue?.ToString();

        // Null or empty input returns null.
        if (!string.IsNullOrEmpty(val))
        {
            var idx = GetStartIndex();
            var len = GetLength();

            // A start index that is negative or at or beyond the end returns null instead of
            // throwing.
            if (idx >= 0 && idx < val.Length)
            {
                // A length below 1 or one that overruns the end takes everything from the index,
                // for example "ABCDEF" with index 2 and length 10 gives "CDEF".
                if (len < 1 || (len + idx) > val.Length)
                    result = val[idx..];
                else
                    result = val.Substring(idx, len);
            }
        }

        return result;
    }

    private int GetStartIndex()
    {
        return GetParameterAsInt(0, 0);
    }

    private int GetLength()
    {
        return GetParameterAsInt(1, -1);
    }
}
