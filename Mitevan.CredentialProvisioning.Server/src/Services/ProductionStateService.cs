/*
 * Moves credential fragments, credentials and production sets out of the NotProduced state and
 * records the outcome. Each Guid overload loads the entity and passes it to the entity overload.
 * The entity overload rejects anything not currently NotProduced, saves the new state and reason,
 * then runs follow-up work: data provider triggers for fragments and credentials, and a client
 * notification plus a production hook for sets. Hook errors are logged and swallowed, while
 * trigger and notification errors reach the caller after the new state is already saved.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Server.Services;


public class ProductionStateService(
    ILogger<ProductionStateService> logger,
    ICredentialService credentialService,
    IProductionSetService productionSetService,
    ICredentialDataProviderService credentialDataProviderService,
    HookFactory hookFactory,
    IProductionSetNotificationService notificationService
) : IProductionStateService
{
    private readonly ILogger<ProductionStateService> _logger = logger;
    private readonly ICredentialService _credentialService = credentialService;
    private readonly IProductionSetService _productionSetService = productionSetService;
    private readonly ICredentialDataProviderService _credentialDataProviderService = credentialDataProviderService;
    private readonly HookFactory _hookFactory = hookFactory;
    private readonly IProductionSetNotificationService _notificationService = notificationService;

    /// <summary>
    /// An unknown fragment id is skipped silently, whereas the entity overload throws on null.
    /// </summary>
    public async Task ChangeCredentialFragmentState(Guid fragmentId, ProvisioningState state, string stateReason)
    {
        _logger.LogInformation("Changing Credential Fragment `{fragmentId}` to state `{state}`", fragmentId, state);

        if (await _credentialService.GetFragment(fragmentId, false) is { } fragment)
        {
            await ChangeCredentialFragmentState(fragment, state, stateReason);
        }
    }

    public async Task ChangeCredentialFragmentState(CredentialFragment fragment, ProvisioningState state, string stateReason)
    {
        // Only a fragment still in NotProduced may change; any other current state throws, so a
        // second call after a move to Produced fails.
        if (fragment is null || fragment.State != ProvisioningState.NotProduced)
        {
            throw new InvalidOperationException();
        }

        fragment.State = state;
        fragment.StateReason = stateReason;
        // The state is stored before the trigger runs, so a failing trigger leaves the new state
        // saved.
        await _credentialService.UpdateFragment(fragment);

        // Any target state other than Produced, including NotProduced itself, selects the
        // NotProduced trigger.
        var dataProviderTriggerType = state == ProvisioningState.Produced ? DataProviderExecutionTrigger.PostFragmentProduced : DataProviderExecutionTrigger.PostFragmentNotProduced;
        try
        {
            // The fragment's template id is passed to the trigger as a string argument.
            await _credentialDataProviderService.Trigger(fragment.CredentialId, dataProviderTriggerType, fragment.FragmentTemplateId.ToString());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when executing Data Provider trigger.");
            // Rethrown after logging so the caller still sees the failure; the finally block calls
            // the hook before the exception leaves.
            throw;
        }
        finally
        {
            // The hook is notified whether or not the trigger succeeded, and its own errors are
            // only logged so they cannot replace a trigger exception.
            try
            {
                // A null hook means no hook notification is sent.
                var prodHook = _hookFactory.CreateHook();
                if (prodHook is not null)
                    await prodHook.NotifyEndCredentialFragment(fragment.CredentialId, fragment.Id, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when calling hook NotifyEndCredentialFragment");
            }
        }
    }

    /// <summary>
    /// Unlike the fragment and set overloads, this one does not filter a missing credential; if Get
    /// returns null, the entity overload throws InvalidOperationException.
    /// </summary>
    public async Task ChangeCredentialState(Guid credId, ProvisioningState state, string stateReason)
    {
        var cred = await _credentialService.Get(credId);

        await ChangeCredentialState(cred, state, stateReason);
    }

    public async Task ChangeCredentialState(Credential cred, ProvisioningState state, string stateReason)
    {
        // The same guard as for fragments: only a NotProduced credential may change.
        if (cred is null || cred.State != ProvisioningState.NotProduced)
        {
            throw new InvalidOperationException();
        }

        cred.State = state;
        cred.StateReason = stateReason;
        await _credentialService.Update(cred);

        var dataProviderTriggerType = state == ProvisioningState.Produced ? DataProviderExecutionTrigger.PostCredentialProduced : DataProviderExecutionTrigger.PostCredentialNotProduced;
        // Trigger errors here propagate unlogged, and no hook is called for credentials.
        await _credentialDataProviderService.Trigger(cred.Id, dataProviderTriggerType, null);
    }

    /// <summary>
    /// An unknown production set id is skipped silently.
    /// </summary>
    public async Task ChangeProductionSetState(Guid prodsetId, ProvisioningState state, string stateReason)
    {
        var prodset = await _productionSetService.Get(prodsetId);
        if (prodset is not null)
        {
            await ChangeProductionSetState(prodset, state, stateReason);
        }
    }

    public async Task ChangeProductionSetState(ProductionSet prodset, ProvisioningState state, string stateReason)
    {
        // Only a NotProduced production set may change; a null set or any other current state
        // throws.
        if (prodset is null || prodset.State != ProvisioningState.NotProduced)
        {
            throw new InvalidOperationException();
        }

        prodset.State = state;
        prodset.StateReason = stateReason;
        await _productionSetService.Update(prodset);

        // notify clients of state change
        await _notificationService.NotifyStateChangeAsync(prodset, state, stateReason);

        // The hook is called only after the client notification completes, and an exception from
        // the notification skips the hook entirely.
        try
        {
            var prodHook = _hookFactory.CreateHook();
            if (prodHook is not null)
                await prodHook.NotifyProductionSetEnded(prodset.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when calling hook ChangeProductionSetState");
        }
    }
}

/// <summary>
/// The prompt suggestion to display in the prompt place holder when the filter is focused, but empty.
/// </summary>
public class PromptSuggestion
{
    /// <summary>
    /// Text displayed in the drop down list
    /// </summary>
    public string Summary { get; set; } = string.Empty;

    /// <summary>
    /// Text displayed in the filter's prompt place holder
    /// </summary>
    public string Prompt { get; set; } = string.Empty;
}
