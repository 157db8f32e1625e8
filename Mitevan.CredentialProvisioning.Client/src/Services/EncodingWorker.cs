/*
 * Runs one queued encoding job through the reader hub and blocks until the server reports
 * completion, the token is cancelled, or MAX_TIMEOUT passes. The constructor forwards the reader
 * client's messages and errors to this worker's MessageNotified as ProductionLog entries. Produce
 * points the shared client's Cancel at the caller's token and attaches a local completion handler.
 * It then starts the job with EncodeFromQueue and waits on a semaphore that the handler releases.
 * Both the token and the handler are detached from the client before Produce returns or throws.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// Encoding worker service.
/// </summary>
public class EncodingWorker : Worker
{
    /// <summary>
    /// Timeout in miliseconds.
    /// </summary>
    public const int MAX_TIMEOUT = 240_000; // 4 min

    /// <summary>
    /// Logger.
    /// </summary>
    protected readonly ILogger _logger;

    /// <summary>
    /// Reader hub.
    /// </summary>
    protected readonly ReaderHub _readerHub;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="api"><see cref="IWorkerAPI"/>.</param>
    public EncodingWorker(ILogger logger, IWorkerAPI api, ReaderHub readerHub) : base(api)
    {
        _logger = logger;
        _readerHub = readerHub;

        // These subscriptions live as long as the reader client, so every later job's messages and
        // errors also reach this worker.
        _readerHub.Client.MessageNotified += (sender, e) => OnMessageNotified(new ProductionLog
        {
            Category = Resources.ProdCategoryEncodeFragment,
            Message = e,
        });

        _readerHub.Client.ErrorNotified += (sender, e) => OnMessageNotified(new ProductionLog
        {
            Level = "error",
            Category = Resources.ProdCategoryEncodeFragment,
            Message = e,
        });
    }

    /// <inheritdoc/>
    public override Task Connect() => _readerHub.Start();

    /// <inheritdoc/>
    public override Task Disconnect() => _readerHub.Stop();

    /// <inheritdoc/>
    public override async Task<ProvisioningState> Produce(string fragmentTemplateId, string itemId, CancellationTokenSource cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null)
    {
        // The semaphore starts at 0 with a maximum of 1, so WaitAsync blocks until pcb releases it
        // once. A second release within the same job throws SemaphoreFullException, which pcb
        // logs.
        SemaphoreSlim sph = new(0, 1);

        try
        {
            ProvisioningState state = ProvisioningState.Pending;

            // Runs onBeforeCompletion before recording the state, so the state is set before the
            // waiter can resume. The release is skipped once cancellation is requested, and the
            // cancelled WaitAsync then ends the wait instead.
            async Task pcb(object? sender, ProvisioningState e)
            {
                if (onBeforeCompletion != null)
                    await onBeforeCompletion();

                state = e;

                if (cancel?.Token.IsCancellationRequested != true)
                {
                    try { sph.Release(); }
                    catch (SemaphoreFullException ex) { _logger.LogError(ex, "OnCompletion semaphore error."); }
                    catch (ObjectDisposedException ex) { _logger.LogError(ex, "OnCompletion semaphore error."); }
                }
            }

            // Cancel is shared client state, read by the client's card waits and raw commands. It
            // is cleared in the finally so that later hub calls do not see this job's token.
            _readerHub.Client.Cancel = cancel;
            _readerHub.Client.ProcessCompleted += pcb;

            try
            {
                // A null or empty process id aborts the job, and the inner finally still detaches
                // pcb.
                string? processId = await _readerHub.EncodeFromQueue(fragmentTemplateId, itemId, isLatest);
                if (string.IsNullOrEmpty(processId))
                    throw new Exception("Wrong process identifier.");

                // WhenAny returns t both when t succeeds and when cancellation ends it, and t is
                // not awaited. In either case Produce returns whatever state holds at that moment
                // without throwing. Only the 240000 ms delay finishing first falls through to the
                // TimeoutException.
                Task t = sph.WaitAsync(cancel?.Token ?? default);
                if (await Task.WhenAny(t, Task.Delay(MAX_TIMEOUT)) == t)
                    return state;
            }
            finally
            {
                _readerHub.Client.Cancel = null;
                _readerHub.Client.ProcessCompleted -= pcb;
            }
        }
        finally
        {
            // A completion that arrives after disposal makes Release throw
            // ObjectDisposedException, and pcb catches and logs it.
            sph?.Dispose();
        }

        throw new TimeoutException("The encoding process took longer than expected.");
    }
}
