using System.Globalization;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataConversion;

/// <summary>
///     Formats a date and time data value with the specified format. Returns the data value unchanged
///     if it cannot be read as a date and time.
/// </summary>
public class DateTimeFormatDataConversion : FieldDataConversion
{
    /// <summary>
    ///     Identifier for the <see cref="DateTimeFormatDataConversion" /> conversion process.
    /// </summary>
    public const string DISCRIMINATOR = "datetimeFormat";

    /// <summary>
    ///     Initializes a <see cref="DateTimeFormatDataConversion" /> object.
    /// </summary>
    public DateTimeFormatDataConversion()
    {
        // Parameter 0 is the output format and parameter 1 the optional input format.
        Parameters = [
            "yyyy-MM-dd",
            string.Empty
        ];
    }

    /// <inheritdoc />
    [JsonIgnore]
    public override string Name => Resources.DateTimeFormatDataConversion;

    /// <inheritdoc />
    public override object? Convert(object? oldValue, object? newValue)
    {
        DateTime date;
        if (newValue is DateTime dt)
            date = dt;
        else if (newValue?.ToString() is not { Length: > 0 } val)
            return newValue;
        else if (GetParameterAsString(1) is { Length: > 0 } inputFormat
                     ? !DateTime.TryParseExact(val, inputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                     : !DateTime.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            return newValue;

        // For example "2024-03-05" with the format "ddMMyyyy" gives "05032024".
        return date.ToString(GetParameterAsString(0, "yyyy-MM-dd"), CultureInfo.InvariantCulture);
    }
}
