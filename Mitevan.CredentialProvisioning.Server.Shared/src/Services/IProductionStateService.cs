using System;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

/// <summary>
///     This service manages the change of state of our database records. The goal is to record state _transitions_ so
///     that any change can automatically be logged in our DB.
/// </summary>
public interface IProductionStateService
{
    /// <summary>
    /// Each overload takes either an id or a loaded object; stateReason may be null.
    /// </summary>
    Task ChangeCredentialFragmentState(Guid fragmentId, ProvisioningState state, string? stateReason);

    Task ChangeCredentialFragmentState(CredentialFragment fragment, ProvisioningState state, string? stateReason);

    Task ChangeCredentialState(Guid credId, ProvisioningState state, string? stateReason);

    Task ChangeCredentialState(Credential cred, ProvisioningState state, string? stateReason);


    Task ChangeProductionSetState(Guid prodsetId, ProvisioningState state, string? stateReason);

    Task ChangeProductionSetState(ProductionSet prodset, ProvisioningState state, string? stateReason);
}
