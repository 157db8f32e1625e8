using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a database data provider for the Credential Management application.
/// </summary>
public class DatabaseDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the database data provider.
    /// </summary>
    public const string DISCRIMINATOR = "database";

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseDataProvider"/> class.
    /// </summary>
    public DatabaseDataProvider()
    {
        // Initialize with a new OleDb connection
        Driver = DatabaseDataProviderDriver.OleDb;
        // The default connection string is a placeholder to be replaced by the user; it is not a
        // usable connection.
        ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=mySource;";
        // Defaults assume a query that returns data and does not fail when it returns nothing.
        ExecutionType = DatabaseDataProviderExecutionType.Query;
        FailIfNoDataRetrieved = false;
        // Zero parameters by default, unlike the console, file and API providers, which default to
        // one.
        Parameters = 0;
    }

    /// <summary>
    /// Gets or sets the driver.
    /// </summary>
    [Display(Name = "DatabaseDriver", ResourceType = typeof(Resources))]
    public DatabaseDataProviderDriver Driver { get; set; }

    /// <summary>
    /// Gets or sets the connection string.
    /// </summary>
    [Display(Name = "ConnectionString", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the SQL query to execute.
    /// </summary>
    [Display(Name = "Query", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string Query { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the query should return a single row.
    /// </summary>
    [Display(Name = "ExecutionType", ResourceType = typeof(Resources))]
    public DatabaseDataProviderExecutionType ExecutionType { get; set; }

    /// <summary>
    /// Gets or sets the index of the record to always fetch from the result set.
    /// </summary>
    [Display(Name = "AlwaysRecord", ResourceType = typeof(Resources))]
    public ulong? AlwaysRecord { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the process should fail if no data is retrieved.
    /// </summary>
    [Display(Name = "FailIfNoDataRetrieved", ResourceType = typeof(Resources))]
    public bool FailIfNoDataRetrieved { get; set; }

    /// <summary>
    /// Gets or sets the parameters for the database data provider.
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
        // The base state is cleared first, then the fetch position goes back to zero so the next
        // read starts from the beginning of the results.
        base.Reset();
        // LatestIndex is excluded from JSON, so this position is not carried by serialized
        // settings.
        LatestIndex = 0;
    }
}
