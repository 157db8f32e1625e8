using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a date and time data provider for the Credential Management application.
/// </summary>
public class DateTimeDataProvider : CredentialDataProvider
{
    /// <summary>
    /// The discriminator for the date and time data provider.
    /// </summary>
    public const string DISCRIMINATOR = "datetime";

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeDataProvider"/> class.
    /// </summary>
    public DateTimeDataProvider()
    {
        // Format2 starts empty, so by default only the first format is set.
        Format1 = "ddMMyyyy";
        // Empty rather than null, so Format2 can be read as a string without a null check.
        Format2 = string.Empty;
    }

    /// <summary>
    /// Gets or sets the main expected date and time format.
    /// </summary>
    [Display(Name = "DateTimeFormat1", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string Format1 { get; set; }

    /// <summary>
    /// Gets or sets whether days of the year should be added to the date result.
    /// </summary>
    [Display(Name = "AddDaysOfYear", ResourceType = typeof(Resources))]
    public bool AddDaysOfYear { get; set; }

    /// <summary>
    /// Gets or sets a secondary date and time format used when it is not possible to convert using the first one.
    /// </summary>
    [Display(Name = "DateTimeFormat2", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string Format2 { get; set; }

    /// <summary>
    /// Gets or sets whether to convert into UTC time when converting to/from a string, or to assume UTC time when
    /// converting from a string without UTC modifier (e.g. Z).
    /// </summary>
    [Display(Name = "UseUTC", ResourceType = typeof(Resources))]
    public bool UseUTC { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;
}
