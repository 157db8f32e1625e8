/*
 * Defines the base for a connection to one remote worker. Subclasses implement connecting,
 * disconnecting and producing a queued item, while the base keeps the REST client passed in and
 * relays log entries to subscribers. Dispose delegates to Disconnect, so disposing a worker also
 * closes its connection.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Worker.API;

/// <summary>
/// This object handle connection to a remote worker on supplied address
/// </summary>
public abstract class Worker : IDisposable
{
    public Worker(IWorkerAPI api)
    {
        // The client is fixed at construction; the private setter keeps it from being replaced
        // from outside.
        API = api;
    }

    /// <summary>
    /// Establish connection to remote worker
    /// Throws exception on error
    /// </summary>
    /// <returns></returns>
    public abstract Task Connect();

    /// <summary>
    /// Close connection to remote worker
    /// </summary>
    /// <returns></returns>
    public abstract Task Disconnect();

    /// <summary>
    /// Productionize supplied queued item
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="queueId">Queue item identifier</param>
    /// <param name="cancel">Operation canceler</param>
    /// <param name="isLatest">Revision value, by default latest</param>
    /// <param name="onBeforeCompletion">Before completion callback</param>
    /// <returns></returns>
    public abstract Task<ProvisioningState> Produce(string fragmentTemplateId, string queueId, CancellationTokenSource cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null);

    /// <summary>
    /// Notify message delegate
    /// </summary>
    public event EventHandler<ProductionLog>? MessageNotified;

    /// <summary>
    /// Notify message event
    /// </summary>
    /// <param name="msg">Log message</param>
    protected void OnMessageNotified(ProductionLog msg)
    {
        // With no subscribers the event is null and the notification is silently dropped.
        MessageNotified?.Invoke(this, msg);
    }

    /// <summary>
    /// Worker API
    /// </summary>
    public IWorkerAPI API { get; private set; }

    public virtual void Dispose()
    {
        Disconnect();
    }
}
