using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a file data provider for the Credential Management application.
/// </summary>
public class FileDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the file data provider.
    /// </summary>
    public const string DISCRIMINATOR = "file";

    /// <summary>
    /// Initializes a new instance of the <see cref="FileDataProvider"/> class.
    /// </summary>
    public FileDataProvider()
    {
        // Sample file name
        File = "file_%{PARAM0}.png";
        // The default path contains one placeholder, matching the single parameter.
        Parameters = 1;
    }

    /// <summary>
    /// Gets or sets the path to the file that contains the data.
    /// </summary>
    [Display(Name = "File", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string File { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the file is read as text (versus binary).
    /// </summary>
    [Display(Name = "ReadAsText", ResourceType = typeof(Resources))]
    public bool ReadAsText { get; set; }

    /// <summary>
    /// Gets or sets the parameters for the file data provider.
    /// </summary>
    [Display(Name = "Parameters", ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;
}
