using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Defines a <see cref="CredentialDataProvider" /> with `execution parameters` capabilities.
/// </summary>
public interface ICredentialDataProviderWithParameters
{
    /// <summary>
    ///     Gets or sets the conditional logic parameters used by the `execute if` and `on error` features.
    /// </summary>
    public uint Parameters { get; set; }
}
