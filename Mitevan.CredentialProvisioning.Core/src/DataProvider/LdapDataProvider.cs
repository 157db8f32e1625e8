using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents an Ldap data provider for the Credential Management application.
/// </summary>
public class LdapDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the Ldap data provider.
    /// </summary>
    public const string DISCRIMINATOR = "ldap";

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapDataProvider"/> class.
    /// </summary>
    public LdapDataProvider()
    {
        // Defaults point at a local server on port 389; the credentials are left null and are
        // optional.
        Server = "localhost";
        Port = 389;
        DistinguishedName = string.Empty;
        Filter = string.Empty;
        // Attribute lists start empty rather than null, so callers can enumerate them directly.
        ReadAttributes = [];
        WriteAttributes = [];
        FailIfNoDataRetrieved = false;
        // Zero parameters by default.
        Parameters = 0;
    }

    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    [Display(Name = "Server", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string Server { get; set; }

    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    [Display(Name = "Port", ResourceType = typeof(Resources))]
    public int Port { get; set; }

    /// <summary>
    /// Gets or sets the optional username for authentication.
    /// </summary>
    [Display(Name = "Username", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string CredentialUser { get; set; }

    /// <summary>
    /// Gets or sets the optional password for authentication.
    /// </summary>
    [Display(Name = "Password", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string CredentialPassword { get; set; }

    /// <summary>
    /// Gets or sets the optional domain for authentication.
    /// </summary>
    [Display(Name = "Domain", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string CredentialDomain { get; set; }

    /// <summary>
    /// Gets or sets the distinguished name.
    /// </summary>
    [Display(Name = "DistinguishedName", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string DistinguishedName { get; set; }

    /// <summary>
    /// Gets or sets the filter.
    /// </summary>
    [Display(Name = "Filter", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string Filter { get; set; }

    /// <summary>
    /// Gets or sets the attributes to retrieve.
    /// </summary>
    [Display(Name = "ReadAttributes", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string[] ReadAttributes { get; set; }

    /// <summary>
    /// Gets or sets the attributes to write.
    /// </summary>
    [Display(Name = "WriteAttributes", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string[] WriteAttributes { get; set; }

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
    /// Gets or sets the parameters for the Ldap data provider.
    /// </summary>
    [Display(Name = "Parameters", ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets or sets the latest index of data fetched by this data provider.
    /// </summary>
    [JsonIgnore]
    public int LatestIndex { get; set; }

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
        // Clears the base state, then restarts from the first entry.
        base.Reset();
        // LatestIndex here is an int, unlike the ulong used by the database, Excel and sequential
        // providers.
        LatestIndex = 0;
    }
}
