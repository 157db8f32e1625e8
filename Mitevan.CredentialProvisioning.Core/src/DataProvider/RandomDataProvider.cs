using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a data provider that returns random numbers.
/// </summary>
public class RandomDataProvider : CredentialDataProvider
{
    /// <summary>
    /// The discriminator for the random numerical data provider.
    /// </summary>
    public const string DISCRIMINATOR = "random";

    /// <summary>
    /// Gets or sets the maximum number of the random number range (exclusive).
    /// </summary>
    [Display(Name = "Stop", ResourceType = typeof(Resources))]
    public ulong Stop { get; set; }

    /// <summary>
    /// Gets or sets the minimum number of the random number range (inclusive).
    /// </summary>
    [Display(Name = "Start", ResourceType = typeof(Resources))]
    public ulong Start { get; set; } = 1;

    /// <summary>
    /// Gets or sets a value indicating whether duplicate results are allowed.
    /// </summary>
    [Display(Name = "AllowDuplicate", ResourceType = typeof(Resources))]
    public bool AllowDuplicate { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;
}
