/*
 * Runs a production token on the client. Run takes credential ids from the server one at a time,
 * or creates them when allocation is manual. ProduceCredential fetches each credential, syncs its
 * data and loops over batches of same-type fragments returned by GetNextFragments. ProduceFragment
 * gets a worker, either cached per fragment template in the context or requested through
 * GetWorker, loads templates and keys into it, queues the credential, runs production and reports
 * the result state to the server. Data produced by workers goes back through
 * UpdateCredentialDataOnServer. Linked cancellation sources and the pause gate on the context are
 * checked between steps, while delegates and events let a UI pick fragments, answer failure
 * prompts and show progress.
 */
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.CardAutomate;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Mitevan.KeyManager.Library.KeyStore;
using log4net;
using Microsoft.IdentityModel.JsonWebTokens;
using Refit;
using ServerContracts = Mitevan.CredentialProvisioning.Server.Contracts;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// Per-run state lives in the ProductionContext passed to each call. The only instance fields that
/// change are the two that capture the last worker error message for ProduceFragment.
/// </summary>
public class ProductionProcess : IDisposable
{
    #region Interfaces
    
    /// <summary>
    /// Provides ProductionTokenAPI, CreateCredential and APIVersion. APIVersion decides which
    /// endpoints are called, with thresholds at 1.2.0, 1.5.0, 1.6.0 and 1.8.0 further down.
    /// </summary>
    private readonly CredentialProvisioningServerService _server;
    private readonly ConnectionConfig _connectionConfig;
    private readonly BehaviorsConfig _behaviorsConfig;
    private readonly DevicesConfig _devicesConfig;
    private readonly CustomizationConfig _customizationConfig;
    private readonly ClientWorkerFactory _workerFactory;
    /// <summary>
    /// Optional. When null, local keys are not merged even if EnableLocalKeyStore is set.
    /// </summary>
    private readonly LocalKeyStore _localKeyStore;
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    /// <summary>
    /// Set by the worker MessageNotified handler for error-level messages with text, and reset at
    /// the start of every ProduceFragment call. It is sent to the server as the fragment failure
    /// reason, falling back to the localized failure message when null.
    /// </summary>
    private string _lastWorkerErrorMessage;
    /// <summary>
    /// Completed by the same handler so ProduceFragment can wait briefly for a late error message.
    /// It is recreated for each fragment, so a completion from an earlier fragment cannot satisfy a
    /// later wait.
    /// </summary>
    private TaskCompletionSource<string> _workerErrorMessageReceived;
    
    #endregion
    
    #region Events

    public event EventHandler<ProvisioningState> Completed;
    protected void OnCompleted(ProvisioningState state)
    {
        Completed?.Invoke(this, state);
    }
    
    public event EventHandler<ProductionLog> MessageNotified;
    protected void OnMessageNotified(ProductionLog msg)
    {
        MessageNotified?.Invoke(this, msg);
    }
    
    /// <summary>
    /// Declared as a plain field rather than an event, so any holder can assign or replace it. The
    /// raising method awaits the handler, so callers continue only after the UI has finished
    /// reacting.
    /// </summary>
    public AsyncEventHandler<VisualNotificationType>? VisualNotificationTriggered;
    protected async Task OnVisualNotificationTriggered(VisualNotificationType visual)
    {
        if (VisualNotificationTriggered != null)
        {
            await VisualNotificationTriggered?.InvokeAsync(this, visual);
        }
    }
    
    public event EventHandler<CredentialFragment> FragmentChanged;
    protected void OnFragmentChanged(CredentialFragment fragment)
    {
        FragmentChanged?.Invoke(this, fragment);
    }
    
    public event EventHandler<WorkerCredentialBase> CredentialDataUpdated;
    protected void OnCredentialDataUpdated(WorkerCredentialBase cred)
    {
        CredentialDataUpdated?.Invoke(this, cred);
    }

    #endregion
    
    #region Properties
    
    /// <summary>
    /// Receives the distinct descriptions of the pending fragments, ordered by priority. Returning
    /// null cancels the current credential (see GetNextFragments).
    /// </summary>
    public Func<IEnumerable<FragmentDescription>, Task<FragmentDescription>>? SelectFragment { get; set; }
    /// <summary>
    /// Consulted only when OnFragmentFailure is Ask. When it is unset, the failure resolves to
    /// FailCredential.
    /// </summary>
    public Func<Task<OnFragmentFailure>>? AskOnFragmentFailure { get; set; }
    /// <summary>
    /// The bool argument is true when the completion strategy allows the production set to be
    /// completed or failed. When the delegate is unset, the failure resolves to Stop.
    /// </summary>
    public Func<bool, Task<OnCredentialFailure>>? AskOnCredentialFailure { get; set; }
    /// <summary>
    /// Used only for manual allocation when no batch entries are queued. If it is unset or returns
    /// false, no credential is created and Run finishes the token as completed.
    /// </summary>
    public Func<Task<bool>>? ConfirmCredentialCreation { get; set; }
    /// <summary>
    /// Called once for each missing dynamic fragment with its candidate templates. A null result
    /// skips creating that fragment.
    /// </summary>
    public Func<CredentialFragmentTemplateBase[], Task<Guid?>>? SelectFragmentTemplate { get; set; }
    /// <summary>
    /// Used in two places: first to collect user inputs before production, whose result is pushed
    /// to the server, and then, when ConfirmCredentialCompletion is set, as a blocking confirmation
    /// after a credential finishes, whose result is ignored.
    /// </summary>
    public Func<Task<IDictionary<string, object>>>? WaitForCredentialDataInputs { get; set; }
    public string ProductionToken { get; }
    public ProductionSet ProductionSet { get; private set; }
    
    #endregion
    
    #region 

    /// <summary>
    /// Follows the pattern used for most messages here: a non-empty custom message overrides the
    /// resource default, while an empty or null one falls back to it.
    /// </summary>
    private string GetProductionTokenCategory()
    {
        string productionTokenCategory = Resources.ProdCategoryToken;
        if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.ProductionTokenCategory))
        {
            productionTokenCategory = _customizationConfig.CustomMessages.ProductionTokenCategory;
        }

        return productionTokenCategory;
    }
    
    /// <summary>
    /// Only stores references. No server or device work happens until Run or ProduceCredential is
    /// called.
    /// </summary>
    public ProductionProcess(CredentialProvisioningServerService server, ClientWorkerFactory workerFactory, 
        ConnectionConfig connectionConfig, BehaviorsConfig behaviorsConfig, 
        DevicesConfig devicesConfig, CustomizationConfig customizationConfig, LocalKeyStore localKeyStore = null)
    {
        _server = server;
        _connectionConfig = connectionConfig;
        _behaviorsConfig = behaviorsConfig;
        _devicesConfig = devicesConfig;
        _customizationConfig = customizationConfig;
        _workerFactory = workerFactory;
        _localKeyStore = localKeyStore;
    }
    
    /// <summary>
    /// Checks devices, initializes the card automate, then loops with one credential per iteration
    /// until there is none left or the production token is cancelled. UnInit is called on the way
    /// out, whether the run ends normally, by cancellation or by an error.
    /// </summary>
    public async Task Run(ProductionContext context)
    {
        log.Info($"Running production token `{context.ProductionToken}`...");

        OnMessageNotified(new ProductionLog
        {
            Category = GetProductionTokenCategory(),
            Message = string.IsNullOrEmpty(_customizationConfig.CustomMessages.GenericWorkInProgress) ? Properties.Resources.ProdLogTokenStarted : _customizationConfig.CustomMessages.GenericWorkInProgress,
        });

        // Any failure from the four checks is logged and replaced by a generic exception. The
        // production set is marked Error first only when OnCredentialFailure is FailProductionSet
        // and the completion strategy allows it. This runs before Automate.Init, so the finally
        // block that calls UnInit is not involved.
        if (_devicesConfig.CheckDevicesAreReady)
        {
            try
            {
                DeviceChecker.CheckReader(_devicesConfig.LFReader);
                DeviceChecker.CheckReader(_devicesConfig.RFIDReader);
                DeviceChecker.CheckReader(_devicesConfig.SAMReader);
                DeviceChecker.CheckPrinter(_devicesConfig.Printer, _devicesConfig.CheckPrinterIsOffline);
            }
            catch (Exception e)
            {
                log.Error(e);
                if (_behaviorsConfig.OnCredentialFailure == OnCredentialFailure.FailProductionSet &&
                    context.CompletionStrategy != CompletionStrategy.DoNotComplete)
                {
                    await _server.ProductionTokenAPI.ChangeProductionSetState(context.ProductionToken, ProvisioningState.Error, null);
                }
                
                throw new Exception(Resources.CheckDevicesAreReadyError);
            }
        }
        
        // Called outside the try, so if Init throws, UnInit is not called.
        await context.Automate.Init();

        try
        {
            Guid? currentCredId;
            do
            {
                // A caller can preset NextCredentialId to choose the next credential. It is read
                // and cleared here, so it is used for one iteration only.
                currentCredId = context.NextCredentialId;
                context.NextCredentialId = null;
                
                // Credentials is the batch queue of field overrides. Null means there is no batch
                // limit; a non-null empty queue means the batch is exhausted. For example, with
                // three entries, each iteration that obtains a credential dequeues one, and the
                // fourth iteration sees Count 0 and takes the else branch.
                if (context.Credentials == null || context.Credentials.Count > 0)
                {
                    if (currentCredId == null)
                    {
                        try
                        {
                            // Pause and cancellation are checked after the fetch, so a credential
                            // the server has already handed out can be passed to CleanupCredential
                            // before the cancellation is rethrown.
                            currentCredId = (await _server.ProductionTokenAPI.GetNextCredentialId(context.ProductionToken))?.Id;
                            await context.Pause.PauseIfRequestedAsync();
                            context.Cancel.ProductionToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            // The id is still null if cancellation happened during the fetch
                            // itself, and then there is nothing to clean up.
                            if (currentCredId != null)
                            {
                                await CleanupCredential(context, currentCredId.Value, 0);
                            }
                            throw;
                        }
                    }
                    
                    if (!currentCredId.HasValue)
                    {
                        // With manual allocation, a null id from the server does not end the run
                        // by itself, because a credential can be created on demand here.
                        if (context.AllocationStrategy == CredentialAllocationStrategy.Manual)
                        {
                            log.Info("Waiting for manual credential allocation from client.");
                            
                            // If we already have credentials created (batch mode), we just need a confirmation to "start" the credential creation
                            bool shouldCreate = context.Credentials != null && context.Credentials.Count > 0;
                            if (!shouldCreate && ConfirmCredentialCreation != null)
                            {
                                shouldCreate = await ConfirmCredentialCreation();
                            }

                            if (shouldCreate)
                            {
                                // The server creates a new credential for the token. In batch mode
                                // this happens for each remaining queued entry, without a
                                // confirmation prompt.
                                currentCredId = await _server.CreateCredential(context.ProductionToken); // manual user input
                            }

                            await context.Pause.PauseIfRequestedAsync();
                            context.Cancel.ProductionToken.Token.ThrowIfCancellationRequested();
                        }
                    }
                    
                    if (currentCredId.HasValue)
                    {
                        log.Info($"Picked credential `{currentCredId}`.");
                        log.Info($"Retrieving credential `{currentCredId}` details...");
                        // The next batch entry is dequeued only while entries remain.
                        // ProduceCredential applies it as field overrides after its first data
                        // sync.
                        await ProduceCredential(context, currentCredId.Value,
                            context.Credentials?.Count > 0 ? context.Credentials.Dequeue() : null);
                    }
                    else
                    {
                        // No id means the loop ends. OnCompleted is raised first, then the server
                        // state is set to Success unless the strategy is DoNotComplete.
                        log.Info($"No more credential to produce, token `{context.ProductionToken}` probably completed.");
                        var prodTokenCompletedMsg = Resources.ProdLogTokenCompleted;
                        if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.ProductionCompleted))
                        {
                            prodTokenCompletedMsg = _customizationConfig.CustomMessages.ProductionCompleted;
                        }
                        OnMessageNotified(new ProductionLog
                        {
                            Category = GetProductionTokenCategory(),
                            Message = prodTokenCompletedMsg,
                        });
                        OnCompleted(ProvisioningState.Success);
                        if (context.CompletionStrategy != CompletionStrategy.DoNotComplete)
                        {
                            await _server.ProductionTokenAPI.ChangeProductionSetState(context.ProductionToken,
                                ProvisioningState.Success, null);
                        }
                    }
                }
                else
                {
                    // The batch is exhausted: the loop ends and success is reported locally, with
                    // no server state change.
                    currentCredId = null;
                    OnCompleted(ProvisioningState.Success);
                }
            } while (currentCredId != null && !context.Cancel.ProductionToken.IsCancellationRequested);
        }
        finally
        {
            // In a finally block, so the automate is released after cancellation and after errors
            // as well as on normal completion.
            await context.Automate.UnInit();
        }
    }

    /// <summary>
    /// Resolves the credential, applies overrides and user inputs, registers it as queued, then
    /// repeatedly asks for the next fragment batch and produces it until none remain. Completion,
    /// cancellation and failure each have their own branch. CompleteCard and the optional sleep run
    /// in the finally block.
    /// </summary>
    public async Task ProduceCredential(ProductionContext context, Guid credId, IDictionary<string, object>? overrideFields = null)
    {
        // Linked to the production token, so cancelling production cancels this credential.
        // Cancelling only this credential, as fragment selection or FailCredential do, leaves the
        // production token running, so Run moves on to the next credential.
        context.Cancel.Credential = CancellationTokenSource.CreateLinkedTokenSource(context.Cancel.ProductionToken.Token);
        context.CurrentCredential = await context.CreateCredentialContext(credId);

        var credential = await _server.ProductionTokenAPI.GetCredential(context.ProductionToken, credId);
        if (credential == null)
        {
            log.Error("Cannot retrieve credential details.");
            return;
        }

        await OnVisualNotificationTriggered(VisualNotificationType.None);
        // The worker-side view of the credential is what workers receive and what the UI shows
        // through CredentialDataUpdated.
        context.CurrentCredential.WorkerCredential = ClientWorkerCredential.FromServerCredential(credential);
        OnCredentialDataUpdated(context.CurrentCredential.WorkerCredential);
        log.Info($"Credential details retrieved. Name: `{credential.Name}` - # Fields: {credential.Data.Count}");
        // Cancellation is checked before the first data sync and before any server-side change to
        // the credential.
        context.Cancel.Credential?.Token.ThrowIfCancellationRequested();

        // Fetches only data changed after the cached LastUpdate and merges it into the worker
        // credential.
        await UpdateWorkerCredentialData(context, credential.Id, context.CurrentCredential.WorkerCredential);

        OnMessageNotified(new ProductionLog
        {
            Message = string.IsNullOrEmpty(_customizationConfig.CustomMessages.GenericWorkInProgress) ? string.Format(Properties.Resources.ProdLogCredentialStarted, credential.Name) : _customizationConfig.CustomMessages.GenericWorkInProgress
        });

        // Overrides are applied before user inputs, so a key present in both ends up with the
        // input value whenever the input is non-null and differs.
        if (overrideFields != null)
        {
            log.Info("Overriding credential fields values.");
            await UpdateCredentialDataOnServer(context, overrideFields);
        }

        // Without a handler, production continues with the current data even if the credential
        // expects user inputs.
        if (context.CurrentCredential.WorkerCredential.HasUserInputs && WaitForCredentialDataInputs != null)
        {
            log.Info($"Waiting for data inputs for credential `{credential.Id}`.");
            OnMessageNotified(new ProductionLog
            {
                Message = Properties.Resources.ProdLogCredentialDataInputs
            });
            var inputs = await WaitForCredentialDataInputs();
            log.Info("Credential data inputs completed.");

            try
            {
                await context.Pause.PauseIfRequestedAsync();
                context.Cancel.Credential?.Token.ThrowIfCancellationRequested();
                // A null result skips the update but does not stop production.
                if (inputs != null)
                {
                    await UpdateCredentialDataOnServer(context, inputs);
                }
            }
            catch (OperationCanceledException)
            {
                // Passes zero produced fragments, so CancelPartiallyProducedCredentialOnStop
                // cannot apply. Only CancelQueuedCredentialOnStop decides between marking the
                // credential Error and releasing its lock.
                await CleanupCredential(context, credential.Id, 0);
                throw;
            }
        }

        // Order matters here: notify the server that the credential is queued (with retries),
        // create any manual dynamic fragments, resync data changed since the last sync, and only
        // then let the automate prepare the card.
        await NotifyCredentialQueued(context, context.CurrentCredential.Id);
        await AllocateManualDynamicFragmentTemplates(context, context.CurrentCredential.Id);
        await UpdateWorkerCredentialData(context, credential.Id, context.CurrentCredential.WorkerCredential);
        await context.Automate.PrepareCard(context.CurrentCredential.AutomateContext);

        try
        {
            // Counts fragments produced across all batches of this credential. CleanupCredential
            // uses it to decide whether the credential counts as partially produced.
            var producedFragments = 0;
            var fragments = new List<CredentialFragment>();
            // Each pass fetches one batch of fragments sharing a type and sub-type. The loop ends
            // after an empty batch has been handled as completion, or once the credential token is
            // cancelled.
            do
            {
                fragments.Clear();
                try
                {
                    log.Info("Getting next fragments to produce...");
                    fragments.AddRange(await GetNextFragments(context, context.CurrentCredential.Id));

                    // If production was cancelled while the batch was fetched, the credential is
                    // cleaned up without throwing. The linked credential token is then cancelled
                    // too, which ends the loop.
                    if (!context.Cancel.ProductionToken.IsCancellationRequested)
                    {
                        if (fragments.Count > 0)
                        {
                            // Each fragment gets its own token linked to the credential token.
                            // isLatest is true only for the last fragment of the batch and is
                            // passed on to the worker's Produce call.
                            for (var i = 0; i < fragments.Count; ++i)
                            {
                                context.Cancel.CredentialFragment = CancellationTokenSource.CreateLinkedTokenSource(context.Cancel.Credential.Token);
                                OnFragmentChanged(fragments[i]);
                                await context.Pause.PauseIfRequestedAsync();
                                context.Cancel.CredentialFragment.Token.ThrowIfCancellationRequested();

                                await ProduceFragment(context, fragments[i], i == fragments.Count - 1);
                                await UpdateWorkerCredentialData(context, credential.Id, context.CurrentCredential.WorkerCredential);
                                producedFragments++;

                                await context.Pause.PauseIfRequestedAsync();
                                context.Cancel.CredentialFragment.Token.ThrowIfCancellationRequested();
                                // Cleared only after a fragment succeeds. On an exception the
                                // source stays set until the next fragment replaces it.
                                context.Cancel.CredentialFragment = null;
                            }
                        }
                        else
                        {
                            // An empty batch means no pending fragment is left for this client, so
                            // the credential is treated as finished.
                            log.Info("No more credential fragment to produce.");
                            var credCompletedMsg = string.Format(Properties.Resources.ProdLogCredentialCompleted, credential.Name);
                            if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.CredentialCompleted))
                            {
                                credCompletedMsg = _customizationConfig.CustomMessages.CredentialCompleted;
                            }
                            OnMessageNotified(new ProductionLog
                            {
                                Category = Properties.Resources.ProdCategoryCredential,
                                Message = credCompletedMsg
                            });
                            await OnVisualNotificationTriggered(VisualNotificationType.ImportantSuccess);

                            // The Completed flag makes the Success state change happen once. It
                            // also makes the later catch blocks skip cleanup, so a cancellation
                            // during the confirmation below does not turn a finished credential
                            // into an Error.
                            if (!context.CurrentCredential.Completed)
                            {
                                await _server.ProductionTokenAPI.ChangeCredentialState(context.ProductionToken, credential.Id, ProvisioningState.Success, null);
                                context.CurrentCredential.Completed = true;
                            }

                            // The confirmation's return value is ignored. Pause and cancellation
                            // are checked right after it.
                            if (WaitForCredentialDataInputs != null && _behaviorsConfig.ConfirmCredentialCompletion)
                            {
                                await WaitForCredentialDataInputs();
                                await context.Pause.PauseIfRequestedAsync();
                                context.Cancel.Credential?.Token.ThrowIfCancellationRequested();
                            }
                        }
                    }
                    else
                    {
                        await CleanupCredential(context, credential.Id, producedFragments);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Only an unfinished credential gets the warning and the cleanup. Clearing the
                    // batch ends the outer loop, and the method returns normally, so Run continues
                    // unless the production token itself was cancelled.
                    if (!context.CurrentCredential.Completed)
                    {
                        OnMessageNotified(new ProductionLog
                        {
                            Level = "warning",
                            Category = Properties.Resources.ProdCategoryCredential,
                            Message = string.Format(Properties.Resources.ProdLogCredentialCanceled, credential.Name)
                        });
                        await CleanupCredential(context, credential.Id, producedFragments);
                    }
                    fragments.Clear();
                }
                catch (Exception e)
                {
                    if (!context.CurrentCredential.Completed)
                    {
                        // The log keeps the real exception message, while the UI message can be
                        // replaced by the custom CredentialError text.
                        var credErrorMsg = string.Format(Properties.Resources.ProdLogCredentialFailed, credential.Name, e.Message);
                        log.Error(credErrorMsg, e);
                        if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.CredentialError))
                        {
                            credErrorMsg = _customizationConfig.CustomMessages.CredentialError;
                        }
                        OnMessageNotified(new ProductionLog
                        {
                            Level = "error",
                            Category = Properties.Resources.ProdCategoryCredential,
                            Message = credErrorMsg
                        });
                        await OnVisualNotificationTriggered(VisualNotificationType.ImportantFailure);

                        var onFailure = _behaviorsConfig.OnCredentialFailure;
                        // With Ask, or with FailProductionSet when the set must not be completed,
                        // the handler chooses the policy. Its bool argument tells it whether
                        // failing the set is allowed. Without a handler, the policy becomes Stop.
                        if (onFailure == OnCredentialFailure.Ask ||
                            (context.CompletionStrategy == CompletionStrategy.DoNotComplete && onFailure == OnCredentialFailure.FailProductionSet))
                        {
                            if (AskOnCredentialFailure != null)
                            {
                                onFailure = await AskOnCredentialFailure(context.CompletionStrategy != CompletionStrategy.DoNotComplete);
                            }
                            else
                            {
                                onFailure = OnCredentialFailure.Stop;
                            }
                        }

                        // The credential is marked Error on the server with the exception message,
                        // whatever policy was chosen.
                        await _server.ProductionTokenAPI.ChangeCredentialState(context.ProductionToken, credId, ProvisioningState.Error, e.Message);

                        // Ignore clears the batch so the loop ends and the method returns
                        // normally, letting Run move to the next credential.
                        if (onFailure == OnCredentialFailure.Ignore)
                        {
                            log.Info("Skipping credential on failure...");
                            fragments.Clear();
                        }
                        else
                        {
                            // For Stop and FailProductionSet, the production token is cancelled,
                            // so Run's loop cannot continue. `throw;` rethrows the original
                            // exception with its stack trace.
                            if (onFailure == OnCredentialFailure.FailProductionSet)
                            {
                                await _server.ProductionTokenAPI.ChangeProductionSetState(context.ProductionToken,
                                    ProvisioningState.Error, $"Production set failed because credential `{credential.Name}` failed.");
                            }

                            context.Cancel.ProductionToken?.Cancel();
                            throw;
                        }
                    }
                }
            } while (fragments.Count > 0 && !(context.Cancel.Credential?.IsCancellationRequested ?? true));
        }
        finally
        {
            // The automate learns whether the credential was cancelled; a missing credential
            // source counts as cancelled. The sleep also runs after exceptions, so errors reach
            // the caller only after the delay. For example, CredentialCompletionSleepSeconds = 3
            // gives a 3000 ms delay.
            await context.Automate.CompleteCard(context.CurrentCredential.AutomateContext,
                context.Cancel.Credential?.IsCancellationRequested ?? true);
            context.CurrentCredential = null;

            if (_behaviorsConfig.CredentialCompletionSleepSeconds > 0)
            {
                await Task.Delay(_behaviorsConfig.CredentialCompletionSleepSeconds * 1000);
            }
        }
    }

    /// <summary>
    /// Runs only against servers reporting API 1.8.0 or newer and only when a selection handler is
    /// set. Each missing dynamic fragment key gets one prompt. Cancellation is checked after each
    /// answer, so cancelling stops before the next fragment is created.
    /// </summary>
    async Task AllocateManualDynamicFragmentTemplates(ProductionContext context, Guid id)
    {
        if (_server.APIVersion != null && _server.APIVersion >= new Version("1.8.0") && SelectFragmentTemplate != null)
        {
            var missingDynamicTemplates = await _server.ProductionTokenAPI.GetMissingDynamicFragmentTemplates(context.ProductionToken, id);
            if (missingDynamicTemplates != null && missingDynamicTemplates.Count > 0)
            {
                foreach (var kp in missingDynamicTemplates)
                {
                    var selectedTemplateId = await SelectFragmentTemplate(kp.Value);
                    context.Cancel.Credential?.Token.ThrowIfCancellationRequested();
                    if (selectedTemplateId != null)
                    {
                        log.Info($"Creating manual dynamic fragment template `{kp.Key}` for credential `{id}`...");
                        await _server.ProductionTokenAPI.CreateManualDynamicFragment(context.ProductionToken, id, kp.Key, selectedTemplateId.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides what a stopped credential leaves behind on the server. For example, with
    /// CancelQueuedCredentialOnStop false and CancelPartiallyProducedCredentialOnStop true, zero
    /// produced fragments release the lock and leave the credential available, while two produced
    /// fragments mark it Error.
    /// </summary>
    private async Task CleanupCredential(ProductionContext context, Guid credId,int producedFragments)
    {
        // if the behavior is set to cancel queued credentials when a stop/error happen
        if (_behaviorsConfig.CancelQueuedCredentialOnStop ||
            (_behaviorsConfig.CancelPartiallyProducedCredentialOnStop && producedFragments > 0))
        {
            // cancel the queued credential gracefully
            if (context.CurrentCredential == null || context.CurrentCredential.Completed == false)
            {
                // CurrentCredential is null when called from Run, so the state change still
                // happens there. Setting Completed afterwards keeps later catch blocks from
                // cleaning the same credential again.
                await _server.ProductionTokenAPI.ChangeCredentialState(context.ProductionToken, credId, ProvisioningState.Error,
                    Resources.ProductionCanceled);
                if (context.CurrentCredential != null)
                {
                    context.CurrentCredential.Completed = true;
                }
            }

            // Only fail production set if this was a production CANCELLATION (user stop), not a credential failure.
            // Credential failures are already handled by OnCredentialFailure.FailProductionSet.
            if (context.Cancel.ProductionToken.IsCancellationRequested &&
                _behaviorsConfig.OnCredentialFailure == OnCredentialFailure.FailProductionSet)
            {
                if (context.CompletionStrategy != CompletionStrategy.DoNotComplete)
                {
                    // Uses the credential label when one is known, otherwise the raw id.
                    var credInfo = context.CurrentCredential?.WorkerCredential?.Label ?? credId.ToString();
                    await _server.ProductionTokenAPI.ChangeProductionSetState(context.ProductionToken,
                        ProvisioningState.Error, $"Production set failed because credential `{credInfo}` failed.");
                }
            }

            // or don't and leave the card unfinished and ignore it - will probably fail if using single use credentials
            // however, this can work with a client that is set to re-download the latest credential after a failure
        }
        else
        {
            // Servers older than API 1.2.0 get no call, so the lock is left as it is.
            if (_server.APIVersion != null && _server.APIVersion >= new Version("1.2.0"))
            {
                await _server.ProductionTokenAPI.ReleaseCredentialLock(context.ProductionToken, credId);
            }
        }
    }
    
    /// <summary>
    /// Retries only while SpoolerSeconds &gt; 0, a credential source exists and it is not
    /// cancelled, waiting SpoolerSeconds between attempts. With SpoolerSeconds = 0 there is a
    /// single attempt. If the credential is cancelled during the wait, Task.Delay throws
    /// OperationCanceledException, which escapes the loop instead of reaching the failure message
    /// below.
    /// </summary>
    private async Task NotifyCredentialQueued(ProductionContext context, Guid credentialId)
    {
        log.Info($"Notifying the server that credential `{credentialId}` has been queued for production...");
            
        var notified = false;
        var trial = 0;
        do
        {
            try
            {
                log.Info($"Notify trial #{++trial}...");
                await _server.ProductionTokenAPI.NotifyCredentialQueued(context.ProductionToken, credentialId);
                notified = true;
            }
            catch (Exception e)
            {
                log.Error("NotifyCredentialQueued failed.", e);
                if (_behaviorsConfig.SpoolerSeconds > 0 && context.Cancel.Credential != null)
                {
                    await Task.Delay(_behaviorsConfig.SpoolerSeconds * 1000,
                        context.Cancel.Credential.Token);
                }
            }
        } while (!notified && _behaviorsConfig.SpoolerSeconds > 0 && context.Cancel.Credential != null && !context.Cancel.Credential.IsCancellationRequested);

        if (!notified)
        {
            // Reached after the last failed attempt. The custom TriggerError text replaces the
            // default when set.
            string errorMsg = "Credential Queued failed to be notified.";
            if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.TriggerError))
            {
                errorMsg = _customizationConfig.CustomMessages.TriggerError;
            }
            throw new Exception(errorMsg);
        }
    }
    
    /// <summary>
    /// Incremental sync that requests only data changed after cred.LastUpdate. The latest change
    /// date of the returned data, or null when nothing came back, becomes the new reference date.
    /// CredentialDataUpdated is raised only when UpdateData reports at least one change.
    /// </summary>
    protected async Task UpdateWorkerCredentialData(ProductionContext context, Guid credentialId, ClientWorkerCredential cred)
    {
        log.Info($"Updating credential `{credentialId}` cache with data updated after `{cred.LastUpdate}`...");
        
        var data = await _server.ProductionTokenAPI.GetCredentialData(context.ProductionToken, credentialId, cred.LastUpdate);
        cred.UpdateDisplayData(data);
            
        var changes = cred.UpdateData(data.ToRawDictionary(), data.Count() > 0 ? data.GetLatestChangeDate() : null);
        log.Info($"Cache updated for credential `{credentialId}`: {changes} changes");
        if (changes > 0)
        {
            OnCredentialDataUpdated(cred);
        }
    }
    
    /// <summary>
    /// Returns the next batch: pending (Empty) fragments, minus those this client cannot handle,
    /// narrowed to one type and sub-type. For example, with a Print fragment and an RFID/Default
    /// fragment pending, a disabled printer and SkipUnsupportedFragments set, the Print fragment is
    /// dropped and every pending RFID/Default fragment is returned.
    /// </summary>
    public async Task<CredentialFragment[]> GetNextFragments(ProductionContext context, Guid credId)
    {
        CredentialFragment[] nextFragments = Array.Empty<CredentialFragment>();
        // get pending fragments
        var fragments = await _server.ProductionTokenAPI.GetCredentialFragments(context.ProductionToken, credId);
        
            
        // filter states
        fragments = fragments.Where(f => f.State == ProvisioningState.Empty);
            
            
        // filter out fragments which we know are unsupported by the client
        if (_behaviorsConfig.SkipUnsupportedFragments)
        {
            // Filtered fragments stay Empty on the server; they are just not returned. If every
            // pending fragment is filtered out, the batch is empty and ProduceCredential treats
            // the credential as completed.
            if (!_devicesConfig.RFIDReader.Enabled)
            {
                fragments = fragments.Where(f => f.FragmentDescription.Type != "RFID" || f.FragmentDescription.SubType != "Default");
            }
                
            if (!_devicesConfig.LFReader.Enabled)
            {
                fragments = fragments.Where(f => f.FragmentDescription.Type != "RFID" || f.FragmentDescription.SubType != "LowFrequency");
            }
                
            if (!_devicesConfig.Printer.Enabled)
            {
                fragments = fragments.Where(f => f.FragmentDescription.Type != "Print");
            }
        }
        
        // determine next fragment type
        var firstFragment = fragments.FirstOrDefault();
        // Without a selection prompt, the batch type comes from the first remaining fragment in
        // server order, not by priority.
        if (firstFragment != null)
        {
            FragmentDescription? fragmentFiltering = firstFragment.FragmentDescription;
            
            // client needs to distinguish which fragment to produce. if fragment selection is enabled, the user can select which fragment to produce in priority
            if (_behaviorsConfig.ConfirmFragmentSelection && SelectFragment != null)
            {
                // filter fragments
                var distinctFragmentDescriptions = fragments.OrderBy(f => f.Priority)
                    .Select(f => f.FragmentDescription).Distinct(new FragmentDescriptionComparer());
                
                // The prompt is skipped only when SkipFragmentSelectionIfUnique is set and there
                // is exactly one distinct description. Count() evaluates the ordered, distinct
                // query.
                if (!_behaviorsConfig.SkipFragmentSelectionIfUnique || distinctFragmentDescriptions.Count() > 1)
                {
                    var selectedFragmentDescription = await SelectFragment(distinctFragmentDescriptions);

                    // Cancelling the choice cancels the credential rather than finishing it.
                    if (selectedFragmentDescription == null)
                    {
                        // Cancelling the credential source before throwing means the outer loop
                        // condition also sees the cancellation.
                        context.Cancel.Credential?.Cancel();
                        throw new OperationCanceledException();
                    }

                    // was a change requested?
                    fragmentFiltering = selectedFragmentDescription;
                }
            }

            // Matching uses Type and SubType only, so fragments of the chosen kind are produced
            // together in one batch.
            if (fragmentFiltering != null)
            {
                nextFragments = fragments.Where(f => f.FragmentDescription.Type == fragmentFiltering.Type && f.FragmentDescription.SubType == fragmentFiltering.SubType).ToArray();
            }
        }

        return nextFragments;
    }
    
    /// <summary>
    /// Returns the worker, a queue item id taken from the worker token's "context" claim, and the
    /// token's expiry. A local worker, used when the server gives no address, carries no token, so
    /// the last two values are null.
    /// </summary>
    protected async Task<Tuple<Worker.API.Worker?, string?, DateTime?>> GetWorker(string token, CredentialFragment fragment)
    {
        log.Info(
            $"Requesting Worker information from the server for fragment `{fragment.Id}` type `{fragment.FragmentDescription.Type}` sub-type `{fragment.FragmentDescription.SubType}`");
        Worker.API.Worker? worker = null;
        string? queueItem = null;
        DateTime? workerTokenExpiration = null;

        // getting worker information
        var workerInfo = await _server.ProductionTokenAPI.GetWorker(token, fragment.Id);
        if (workerInfo != null)
        {
            if (string.IsNullOrEmpty(workerInfo.Address)) // the client should use its own local worker
            {
                // Local workers are configured by fragment type. A null result leaves the worker
                // null, and ProduceFragment then throws.
                var workerConfig = _connectionConfig.Workers.Get(fragment.FragmentDescription.Type);

                if (workerConfig != null)
                {
                    log.Info($"Creating worker connection to the address `{workerConfig.Address}` provided locally...");

                    worker = await _workerFactory.CreateWorker(workerConfig, fragment.FragmentDescription);
                }
                else
                {
                    log.Error($"No local worker of type `{fragment.FragmentDescription.Type}` has been configured.");
                }
            }
            else // the client should use the worker address provided by the server
            {
                log.Info(
                    $"Creating worker connection to the address `{workerInfo.Address}` provided by the server...");

                // Detect and fix localhost addresses - if server says "localhost" but host is elsewhere, replace it
                if (Uri.TryCreate(workerInfo.Address, UriKind.RelativeOrAbsolute, out var workerUri) &&
                    Uri.TryCreate(_connectionConfig.LCPServer.Address, UriKind.RelativeOrAbsolute, out var serverUri) &&
                    workerUri.Host != serverUri.Host &&
                    workerUri.Host.ToLowerInvariant() == "localhost")
                {
                    log.Info($"Automatically replacing Worker address host `localhost` by `{serverUri.Host}`.");
                    var uriBuilder = new UriBuilder(workerInfo.Address) { Host = serverUri.Host };
                    workerInfo.Address = uriBuilder.Uri.ToString();
                }

                var workerToken = workerInfo.AuthToken?.TokenValue;
                worker =
                   _workerFactory.CreateWorker(workerInfo.Address, workerToken, 
                        _connectionConfig.LCPServer.Ssl, _connectionConfig.LCPServer.Proxy, fragment.FragmentDescription);

                // ReadJsonWebToken parses the token without validating it. ValidTo becomes the
                // cache expiry, and a "context" claim means the server has already queued this
                // credential on the worker, so ProduceFragment skips template and key loading and
                // AddToQueue.
                if (string.IsNullOrEmpty(workerToken) == false)
                {
                    var handler = new JsonWebTokenHandler();
                    var jwt = handler.ReadJsonWebToken(workerToken);
                    workerTokenExpiration = jwt.ValidTo;
                    var context = jwt.GetClaim("context");
                    if (context != null)
                    {
                        queueItem = context.Value;
                    }
                }
            }
        }
        else
        {
            log.Error("No worker information returned from the server.");
        }

        if (worker != null)
        {
            // Attached once for each worker GetWorker creates. A cached worker keeps the handler
            // from its first fragment, including that fragment's Displayed category.
            worker.MessageNotified += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(fragment.FragmentDescription.Displayed))
                {
                    e.Category = fragment.FragmentDescription.Displayed;
                }
                
                // bell SDK uses cancellation token in exceptions, therefore we need to change them
                if (!string.IsNullOrEmpty(e.Message) && e.Message.Contains("The operation was canceled."))
                {
                    e.Message = Resources.ProductionCanceled;
                }
                
                log.Info($"Message notified from worker: {e.Level} - {e.Category} - {e.Message}");

                // Recorded before the custom CredentialFragmentError replacement below, so the
                // server receives the worker's own text while the UI sees the custom one.
                if (e.Level == "error")
                {
                    if (!string.IsNullOrEmpty(e.Message))
                    {
                        _lastWorkerErrorMessage = e.Message;
                        _workerErrorMessageReceived?.TrySetResult(e.Message);
                    }
                }
                
                if (e.Level == "error" && !string.IsNullOrEmpty(_customizationConfig.CustomMessages.CredentialFragmentError))
                {
                    e.Message = _customizationConfig.CustomMessages.CredentialFragmentError;
                }
                
                // Only the three known card-handling info messages are mapped to custom texts; any
                // other info message passes through unchanged.
                if (e.Level == "info")
                {
                    if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.GenericWorkInProgress) 
                        && (e.Message == Encoding.Client.Properties.Resources.CardCommunication || e.Message == Encoding.Client.Properties.Resources.CardInserted)) 
                    {
                        e.Message = _customizationConfig.CustomMessages.GenericWorkInProgress;
                    }
                    else if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.WaitingCardInsertion) && e.Message == Encoding.Client.Properties.Resources.WaitCardInsertion)
                    {
                        e.Message = _customizationConfig.CustomMessages.WaitingCardInsertion;
                    }
                    else if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.WaitingCardRemoval) && e.Message == Encoding.Client.Properties.Resources.WaitCardRemoval)
                    {
                        e.Message = _customizationConfig.CustomMessages.WaitingCardRemoval;
                    }
                }
                
                OnMessageNotified(e);
            };
        }

        return new Tuple<Worker.API.Worker?, string?, DateTime?>(worker, queueItem, workerTokenExpiration);
    }
    
    /// <summary>
    /// Prepares the fragment on the server and moves the card, obtains a connected worker, makes
    /// sure the credential is queued on it, runs Produce, and reports the resulting state. Failure
    /// handling can retry by calling this method again, skip the fragment, or fail the whole
    /// credential.
    /// </summary>
    public async Task ProduceFragment(ProductionContext context, CredentialFragment fragment, bool isLatest = true)
    {
        // Reset on every call, including each retry, so an error from an earlier attempt is not
        // reported for this one.
        _lastWorkerErrorMessage = null;
        _workerErrorMessageReceived = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        
        if (context.CurrentCredential == null)
        {
            throw new Exception("Current Credential is undefined.");
        }
        
        if (fragment.FragmentTemplateId == null)
        {
            throw new Exception("Missing fragment template id.");
        }
        
        log.Info(
            $"Starting production of credential fragment `{fragment.Id}` for credential `{context.CurrentCredential.Id}`...");
        
        OnMessageNotified(new ProductionLog
        {
            Category = Properties.Resources.ProdCategoryCredentialFragment,
            Message = string.IsNullOrEmpty(_customizationConfig.CustomMessages.GenericWorkInProgress) ? string.Format(Properties.Resources.ProdLogCredentialFragmentStarted, fragment.FragmentDescription.Type, context.CurrentCredential.WorkerCredential?.Label) : _customizationConfig.CustomMessages.GenericWorkInProgress,
        });

        await _server.ProductionTokenAPI.PrepareCredentialFragment(context.ProductionToken, fragment.Id);

        await context.Automate.MoveCardForFragment(context.CurrentCredential.AutomateContext,
            fragment.FragmentDescription.Type);
        
        Worker.API.Worker? worker = null;
        string queueItem = null;

        // Workers and token expirations are both cached under the fragment template id, so
        // fragments sharing a template reuse one worker.
        var workerCacheKey = fragment.FragmentTemplateId.Value.ToString();
        
        // discard workers having expired token
        if (context.Workers.ContainsKey(workerCacheKey)
            && context.WorkerTokenExpirations.TryGetValue(workerCacheKey, out var expiration)) 
        {
            // A 30-second margin applies: a token expiring 20 seconds from now counts as expired,
            // so the worker is dropped and requested again before use.
            if (expiration <= DateTime.UtcNow.AddSeconds(30))
            {
                log.Info($"Worker token expired for fragment template `{workerCacheKey}`. Refreshing worker details.");
                    
                context.Workers.Remove(workerCacheKey);
                context.WorkerTokenExpirations.Remove(workerCacheKey);
            }
        }

        #region get the worker of the fragment from cache or from the server
        
        if (context.Workers.ContainsKey(workerCacheKey))
        {
            log.Info(
                $"Getting worker of fragment type `{fragment.FragmentDescription.Type}` sub-type `{fragment.FragmentDescription.SubType}` from context cache");
            worker = context.Workers[fragment.FragmentTemplateId.Value.ToString()];
        }
        else
        {
            try
            {
                var workerData = await GetWorker(context.ProductionToken, fragment);
                worker = workerData.Item1;
                queueItem = workerData.Item2;
                    
                if (workerData.Item3 != null)
                {
                    context.WorkerTokenExpirations[workerCacheKey] = workerData.Item3.Value;
                }
            }
            catch (ApiException e)
            {
                // if a worker of the fragment type couldn't be retrieve from the server
                if (e.StatusCode == HttpStatusCode.InternalServerError)
                {
                    throw new Exception(string.Format(Resources.GetWorkerFromServerError, fragment.FragmentDescription.Type), e);
                }
                throw;
            }
                
            if (worker == null)
            {
                throw new Exception(
                    $"Cannot retrieve worker for fragment template id `{fragment.FragmentTemplateId}` type `{fragment.FragmentDescription.Type}`.");
            }

            // Only newly obtained workers are connected; cached ones are reused as they are.
            await worker.Connect();

            // Workers that came with a server queue item are not cached, so a later fragment of
            // the same template requests its worker again.
            if (string.IsNullOrEmpty(queueItem))
            {
                context.Workers.Add(workerCacheKey, worker);
            }
        }


        #endregion

        #region Prepare worker with the credential
        // Without a queue item, the client must prepare the worker itself: load the template and
        // keys if needed, then queue the credential.
        if (string.IsNullOrEmpty(queueItem)) // no existing worker id for this credential - create it 
        {
            #region Prepare worker with fragment template (if required by the worker)

            if (!await worker.API.HasTemplate(fragment.FragmentTemplateId.Value.ToString()))
            {
                log.Info(
                    $"Worker is missing template `{fragment.FragmentTemplateId}`. Trying to load it from the central server (if authorized).");

                var tpl = await _server.ProductionTokenAPI.GetCredentialFragmentTemplate(context.ProductionToken,
                              fragment.FragmentTemplateId.Value) ??
                          throw new Exception(
                              $"Cannot retrieve fragment template `{fragment.FragmentTemplateId}` details from server.");
                await worker.API.LoadTemplate(fragment.FragmentTemplateId.Value.ToString(),
                    tpl.Content);

                // scoped to template
                if (!context.CacheSynchronized)
                {
                    log.Info("Syncing template scoped keys...");
                    CredentialKey[]? tplkeys = null;

                    // From API 1.6.0, keys are requested without a fragment id, and failures only
                    // log a warning. On older servers, only RFID fragments that are not
                    // low-frequency fetch them, and errors there propagate.
                    if (_server.APIVersion != null && _server.APIVersion >= new Version("1.6.0"))
                    {
                        try
                        {
                            tplkeys = await _server.ProductionTokenAPI.GetCredentialFragmentKeys(context.ProductionToken,
                                null, CredentialKeyScope.Template);
                        }
                        catch (Exception e)
                        {
                            log.Warn("Keys synchronization failed.", e);
                        }
                    }
                    else if (fragment.FragmentDescription != null && fragment.FragmentDescription.Type == "RFID" &&
                             !fragment.FragmentDescription.IsRFIDLowFrequency())
                    {
                        // this is only for non-LF, so PKCS#11 keys can be retrieved
                        tplkeys = await _server.ProductionTokenAPI.GetCredentialFragmentKeys(context.ProductionToken,
                            fragment.Id, CredentialKeyScope.Template);
                    }

                    if (tplkeys != null)
                    {
                        if (tplkeys.Length > 0)
                        {
                            log.Info($"{tplkeys.Length} template scoped keys retrieved, pushing to worker...");
                            await worker.API.LoadKeys(tplkeys);
                            
                            // Merge in local keys at template scope (e.g. RSA private keys from LCP workstation)
                            if (_behaviorsConfig.EnableLocalKeyStore && _localKeyStore != null)
                            {
                                var localKeyIds = await _localKeyStore.GetAll();
                                var localKeys = new List<CredentialKey>();
                                foreach (var keyId in localKeyIds)
                                {
                                    var key = await _localKeyStore.GetCredentialKey(keyId);
                                    if (key != null && (key.KeyStoreType != "database" || !string.IsNullOrEmpty(key.Value)))
                                    {
                                        localKeys.Add(key);
                                        log.Info($"Using local key `{keyId.Id}`.");
                                    }
                                }
                                if (localKeys.Count > 0)
                                {
                                    log.Info($"{localKeys.Count} local keys prepared, pushing to worker...");
                                    await worker.API.LoadKeys(localKeys.ToArray());
                                }
                            }
                        }

                        context.CacheSynchronized = true;
                    }
                }
            }

            #endregion
            
            // scope to the credential fragment
            log.Info("Syncing credential scoped keys (if any)...");
            // Fetched for every fragment this client queues. The keys travel as VolatileKeys
            // inside the credential passed to AddToQueue.
            var keys = await _server.ProductionTokenAPI.GetCredentialFragmentKeys(context.ProductionToken,
                fragment.Id, CredentialKeyScope.Credential);
            if (keys != null && keys.Length > 0)
            {
                log.Info($"{keys.Length} credential scoped keys retrieved, attaching to the worker credential data.");

                // attach keys to the credential data
                var workerCred = context.CurrentCredential?.WorkerCredential;
                if (workerCred != null)
                {
                    workerCred.VolatileKeys = keys;
                }
                else
                {
                    log.Warn("No worker credential to attach keys to.");
                }
            }

            // at this point, we should know what is the worker is about to produce
            // so we send this information to the worker which can prepare the production and check if everything is
            // ready for this credential production (e.g. key chunks requests)
            queueItem = (await worker.API.AddToQueue(fragment.FragmentTemplateId.Value.ToString(),
                context.CurrentCredential?.WorkerCredential)).Id;
        }

        #endregion

        // Both paths, server-provided and client-queued, must end with a queue item id before
        // production.
        if (string.IsNullOrEmpty(queueItem))
        {
            throw new Exception("An unexpected error occured. Cannot queue the credential to the worker.");
        }

        await context.Automate.PrepareFragment(context.CurrentCredential?.AutomateContext,
            fragment.FragmentDescription?.Type);
        
        // The callback runs when the worker finishes the fragment. It completes the automate step,
        // reads the queue item's data and pushes changed values to the server. A failed push
        // cancels the credential and rethrows into the worker's Produce call.
        var fragmentResult = await worker.Produce(fragment.FragmentTemplateId.Value.ToString(), queueItem,
            context.Cancel.CredentialFragment, isLatest, async () => {
                await context.Automate.CompleteFragment(context.CurrentCredential?.AutomateContext,
                    fragment.FragmentDescription?.Type);
                
                var item = await worker.API.GetFromQueue(fragment.FragmentTemplateId.Value.ToString(), queueItem);

                if (item != null)
                {
                    try
                    {
                        await UpdateCredentialDataOnServer(context, item.Data);
                    }
                    catch (Exception e)
                    {
                        // propagate the exception to the caller and abort the production
                        log.Error("Error when updating data on server.", e);
                        context.Cancel.Credential?.Cancel();
                        throw;
                    }
                }
                else
                {
                    log.Warn($"Cannot retrieve item `{queueItem}` details from queue right after fragment process completion.");
                }
            });
        
         
        if (fragmentResult == ProvisioningState.Error)
        {
            log.Info($"Production of fragment `{fragment.Id}` failed.");
            var msg = string.Format(Properties.Resources.ProdLogCredentialFragmentFailed, fragment.FragmentDescription.Type, context.CurrentCredential.WorkerCredential?.Label);
            if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.CredentialFragmentError))
            {
                msg = _customizationConfig.CustomMessages.CredentialFragmentError;
            }
            OnMessageNotified(new ProductionLog
            {
                Level = "error",
                Category = Properties.Resources.ProdCategoryCredentialFragment,
                Message = msg
            });
            
            var onFailure = _behaviorsConfig.OnFragmentFailure;
            // Ask becomes the handler's answer, or FailCredential when there is no handler.
            if (onFailure == OnFragmentFailure.Ask)
            {
                if (AskOnFragmentFailure != null)
                {
                    onFailure = await AskOnFragmentFailure();
                }
                else
                {
                    onFailure = OnFragmentFailure.FailCredential;
                }
            }

            // Retry runs this whole method again: server preparation, card movement and worker
            // lookup, usually from the cache. It repeats for as long as the policy resolves to
            // Retry.
            if (onFailure == OnFragmentFailure.Retry)
            {
                log.Info("Retrying production of the fragment...");
                // recursion!
                await ProduceFragment(context, fragment, isLatest);
            }
            else
            {
                // Wait briefly for the worker's error message to be captured from MessageNotified.
                // The worker notifies the error BEFORE emitting OnEvent(Error), but the server
                // processes messages asynchronously, so this wait guarantees the message arrives.
                if (_lastWorkerErrorMessage == null)
                {
                    // Waits at most 200 ms, and returns earlier if the handler records an error
                    // message in the meantime.
                    await Task.WhenAny(_workerErrorMessageReceived.Task, Task.Delay(200));
                }
                await _server.ProductionTokenAPI.ChangeCredentialFragmentState(context.ProductionToken, fragment.Id,
                    ProvisioningState.Error, _lastWorkerErrorMessage ?? msg);
                
                // FailCredential cancels the credential and throws a normal exception, which
                // reaches ProduceCredential's general catch and its OnCredentialFailure policy.
                // Any other answer leaves the fragment in Error and moves on to the next fragment.
                if (onFailure == OnFragmentFailure.FailCredential)
                {
                    context.Cancel.Credential?.Cancel();
                    throw new Exception(Resources.AbortOnFragmentFailure);
                }
                else
                {
                    log.Info("Skipping fragment on failure...");
                }
            }
        }
        else if (fragmentResult != ProvisioningState.Empty)
        {
            OnMessageNotified(new ProductionLog
            {
                Category = Properties.Resources.ProdCategoryCredentialFragment,
                Message = string.IsNullOrEmpty(_customizationConfig.CustomMessages.GenericWorkInProgress) ? string.Format(Properties.Resources.ProdLogCredentialFragmentCompleted, fragment.FragmentDescription.Type, context.CurrentCredential.WorkerCredential?.Label) : _customizationConfig.CustomMessages.GenericWorkInProgress
            });
            
            try
            {
                // Any exception from this state change is treated as a failed server trigger. The
                // credential is cancelled and a custom or default message is thrown with the
                // original exception as inner exception.
                await _server.ProductionTokenAPI.ChangeCredentialFragmentState(context.ProductionToken, fragment.Id, fragmentResult);
            }
            catch (Exception e) // I don't have a better way to see if the trigger failed because of an unattended worker...
            {
                log.Error("Error when running ChangeCredentialFragmentState. A trigger probably failed, canceling the credential production...", e);
                context.Cancel.Credential?.Cancel();
                string errorMsg = "Credential production aborted on fragment triggers failure.";
                if (!string.IsNullOrEmpty(_customizationConfig.CustomMessages.TriggerError))
                {
                    errorMsg = _customizationConfig.CustomMessages.TriggerError;
                }
                throw new Exception(errorMsg, e);
            }
        }
    }
    
    /// <summary>
    /// Sends only keys that already exist in the credential data, have non-null values and whose
    /// string form differs from the cached one. Images send their original bytes and byte arrays
    /// are hex-encoded; for example, bytes 0A FF become "0AFF". Everything else uses ToString. Each
    /// changed value is also written to the local data, so later fragments see it.
    /// </summary>
    private async Task UpdateCredentialDataOnServer(ProductionContext context, IDictionary<string, object> data)
    {
        // this function gets data from the worker of a fragment and post it to the server so data resulting of the production are stored on the server
        // this can be other RFID numbers, some credential elements, etc.
        var credData = context.CurrentCredential?.WorkerCredential?.Data as IDictionary<string, object>;
        // Nothing happens when the credential data is not a string-keyed dictionary or when no
        // data is given.
        if (credData != null && data != null)
        {
            var dataToUpdate = new Dictionary<string, string>();
            foreach (var key in data.Keys)
            {
                if (credData.ContainsKey(key))
                {
                    if (data[key] != null)
                    {
                        if (data[key] is CredentialImage credentialImage)
                        {
                            // always send the full original image to the server
                            byte[] originalBytes = credentialImage.OriginalBytes;
                            if (originalBytes != null)
                            {
                                dataToUpdate[key] = Convert.ToHexString(originalBytes);
                            }
                        }
                        else if (data[key] is byte[] bytes)
                        {
                            dataToUpdate[key] = Convert.ToHexString(bytes);
                        }
                        else
                        {
                            dataToUpdate[key] = data[key].ToString() ?? string.Empty;
                        }
                    }
                }
            }
 
            var nbchanges = 0;
            foreach (var d in dataToUpdate)
            {
                var keyName = d.Key;
                var keyValue = d.Value;
                
                if (credData.ContainsKey(keyName) && keyValue != null)
                {
                    // Compares string forms, so a cached int 5 and an incoming "5" count as equal
                    // and nothing is sent.
                    if (credData[keyName]?.ToString() != keyValue && context.CurrentCredential != null)
                    {
                        // update data on server
                        if (_server.APIVersion != null && _server.APIVersion >= new Version("1.5.0"))
                        {
                            await _server.ProductionTokenAPI.UpdateCredentialDataValueByNameEx(context.ProductionToken, context.CurrentCredential.Id, 
                                keyName, keyValue);
                        }
                        else
                        {
                            await _server.ProductionTokenAPI.UpdateCredentialDataValueByName(context.ProductionToken, context.CurrentCredential.Id,
                                keyName, keyValue);
                        }

                        // update local credential data
                        credData[keyName] = keyValue;
                        
                        // update credential context to be used by next fragments
                        context.CurrentCredential?.WorkerCredential?.UpdateDisplayDataValue(keyName, credData[keyName] as string);
                        
                        nbchanges++;
                    }
                }
            }

            // Raised once after all keys are processed, and only if at least one value changed.
            if (nbchanges > 0)
            {
                OnCredentialDataUpdated(context.CurrentCredential?.WorkerCredential);
            }
        }
    }

    public void Dispose()
    {
        
    }
    
    #endregion
}
