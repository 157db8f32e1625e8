/*
 * Implements the production hook with no-ops: both notifications return an already completed task
 * and no attributes are added, so callers can await them without side effects.
 */
using System;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class ProductionHookStubService :
    IProductionHook
{
    public Task NotifyEndCredentialFragment(Guid credentialId, Guid fragmentId, Exception ex = null)
        => Task.CompletedTask;

    public Task NotifyProductionSetEnded(Guid prodsetId)
        => Task.CompletedTask;

    /// <inheritdoc />
    public void GetAdditionalAttributes(IList<string> attributes)
    {
        // stub, no attributes to add.
    }
}
