using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// Worker service.
/// </summary>
public abstract class Worker : IDisposable
{
    /// <summary>
    /// Connect worker to the server or productor.
    /// </summary>
    /// <returns></returns>
    public abstract Task Connect();

    /// <summary>
    /// Disconnect worker to the server or productor.
    /// </summary>
    /// <returns></returns>
    public abstract Task Disconnect();

    /// <summary>
    /// Produce next fragment to the queue.
    /// </summary>
    /// <param name="fragmentTemplateId">Fragment template identifier.</param>
    /// <param name="queueId">Queue identifier.</param>
    /// <param name="cancel"><see cref="CancellationTokenSource"/> for the actions.</param>
    /// <param name="isLatest">If set to latest no more fragments are required.</param>
    /// <param name="onBeforeCompletion">Executes before the completion, should be used for control of encoding process integrity.</param>
    /// <returns><see cref="Task"/> representing the operation with <see cref="ProvisioningState"/>.</returns>
    /// <exception cref="Exception">No fragment was produced.</exception>
    public abstract Task<ProvisioningState> Produce(string fragmentTemplateId, string queueId, CancellationTokenSource cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null);

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="api"><see cref="IWorkerAPI"/>.</param>
    public Worker(IWorkerAPI api)
    {
        // API is set only here, so subclasses can read it but cannot replace it.
        API = api;
    }

    /// <summary>
    /// Notifies when a message is reported.
    /// </summary>
    public event EventHandler<ProductionLog>? MessageNotified;

    /// <summary>
    /// Notifies when a message is reported.
    /// </summary>
    /// <param name="msg">Message.</param>
    protected void OnMessageNotified(ProductionLog msg)
    {
        // This is raised synchronously on the reporting thread. For EncodingWorker these are the
        // threads that run reader hub callbacks, not necessarily the UI thread, so WPF subscribers
        // may need to marshal to the Dispatcher.
        MessageNotified?.Invoke(this, msg);
    }

    /// <summary>
    /// Gets a <see cref="IWorkerAPI"/> instance.
    /// </summary>
    public IWorkerAPI API { get; private set; }

    /// <inheritdoc/>
    public virtual void Dispose() => Disconnect();
}
