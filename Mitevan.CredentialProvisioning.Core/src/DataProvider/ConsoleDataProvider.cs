using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a console data provider for the Credential Management application.
/// </summary>
public class ConsoleDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the console data provider.
    /// </summary>
    public const string DISCRIMINATOR = "console";

    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleDataProvider"/> class.
    /// </summary>
    public ConsoleDataProvider()
    {
        // Default console application
        Application = "myApp.exe";
        // The default takes one parameter.
        Parameters = 1;
    }

    /// <summary>
    /// Gets or sets the name of the application that will be executed.
    /// </summary>
    [Display(Name = "Application", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string Application { get; set; }

    /// <summary>
    /// Gets or sets the command line arguments that will be passed to the application.
    /// </summary>
    [Display(Name = "Arguments", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string Arguments { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the return code of the application should be handled.
    /// </summary>
    [Display(Name = "HandleReturnCode", ResourceType = typeof(Resources))]
    public bool HandleReturnCode { get; set; }

    /// <summary>
    /// Gets or sets the parameters for the console data provider.
    /// </summary>
    [Display(Name = "Parameters", ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;

    /// <summary>
    /// Parameters are always sensitive, so no need for a specific property.
    /// </summary>
    [JsonIgnore]
    public override bool IsSensitive => true;
}
