using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents an Excel data provider for the Credential Management application.
/// </summary>
public class ExcelDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the Excel data provider.
    /// </summary>
    public const string DISCRIMINATOR = "excel";

    /// <summary>
    /// Initializes a new instance of the <see cref="ExcelDataProvider"/> class.
    /// </summary>
    public ExcelDataProvider()
    {
        // Initialize with first row as column names
        IsFirstRowAsColumnNames = true;
        // By default an empty result set does not fail the process.
        FailIfNoDataRetrieved = false;
        // Zero parameters by default.
        Parameters = 0;
    }

    /// <summary>
    /// Gets or sets the path to the file that contains the Excel data.
    /// </summary>
    [Display(Name = "File", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string File { get; set; }

    /// <summary>
    /// Gets or sets the name of the worksheet containing the data.
    /// </summary>
    [Display(Name = "Worksheet", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string Worksheet { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the first row's content will be used as column names.
    /// </summary>
    [Display(Name = "IsFirstRowAsColumnNames", ResourceType = typeof(Resources))]
    public bool IsFirstRowAsColumnNames { get; set; }

    /// <summary>
    /// Gets or sets a filter as a formula or an expression used in RowFilter to select rows based on specific conditions.
    /// </summary>
    [Display(Name = "RowFilter", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string RowFilter { get; set; }

    /// <summary>
    /// Gets or sets the index of the record to always fetch from the result set.
    /// </summary>
    [Display(Name = "AlwaysRecord", ResourceType = typeof(Resources))]
    public int? AlwaysRecord { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the process should fail if no data is retrieved.
    /// </summary>
    [Display(Name = "FailIfNoDataRetrieved", ResourceType = typeof(Resources))]
    public bool FailIfNoDataRetrieved { get; set; }

    /// <summary>
    /// Gets or sets the parameters for the excel data provider.
    /// </summary>
    [Display(Name = "Parameters", ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets or sets the latest index of data fetched by this data provider.
    /// </summary>
    [JsonIgnore]
    public ulong LatestIndex { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;

    /// <summary>
    /// Resets any state persisted by this data provider.
    /// </summary>
    public override void Reset()
    {
        // Clears the base state, then restarts reading from the first record.
        base.Reset();
        // Here LatestIndex is ulong while AlwaysRecord is int, unlike the database provider, where
        // both are ulong.
        LatestIndex = 0;
    }
}
