using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Represents the <see cref="CredentialTemplate" /> credential allocation mode.
/// </summary>
public enum CredentialAllocationStrategy
{
    /// <summary>
    ///     Represents a <see cref="CredentialTemplate" /> with a manual credential allocation.
    /// </summary>
    [Display(Name = nameof(Resources.CredentialAllocationManual), ResourceType = typeof(Resources))]
    Manual,

    /// <summary>
    ///     Represents a <see cref="CredentialTemplate" /> with an unlimited credential allocation.
    /// </summary>
    [Display(Name = nameof(Resources.CredentialAllocationInfinite), ResourceType = typeof(Resources))]
    Infinite,

    /// <summary>
    ///     Represents a <see cref="CredentialTemplate" /> which uses the credential information from an API call.
    /// </summary>
    [Display(Name = nameof(Resources.CredentialAllocationFromClient), ResourceType = typeof(Resources))]
    FromClient,

    // The names below are the same strategies as the server and the client name them.
    Client = FromClient,
    ReuseCredentials = Manual
}
