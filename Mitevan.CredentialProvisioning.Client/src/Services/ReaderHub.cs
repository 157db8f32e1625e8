using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Microsoft.AspNetCore.SignalR.Client;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// SignalR hub reader host.
/// </summary>
public class ReaderHub : IReaderHub
{
    /// <summary>
    /// SignalR <see cref="HubConnection"/> instance.
    /// </summary>
    protected readonly HubConnection _hub;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="hub">SignalR <see cref="HubConnection"/> instance.</param>
    public ReaderHub(HubConnection hub)
    {
        // Client shares this connection, so server calls to the readers and EncodeFromQueue use
        // one link, and Stop ends both.
        _hub = hub;
        // The client binds its hub handlers in its constructor, so they exist before Start
        // connects.
        Client = new(hub);
    }

    /// <summary>
    /// Gets a <see cref="LLAReaderClient"/> instance.
    /// </summary>
    public LLAReaderClient Client { get; private set; }

    /// <summary>
    /// Starts the connection.
    /// </summary>
    public Task Start() => _hub.StartAsync();

    /// <summary>
    /// Stops the connection.
    /// </summary>
    public Task Stop() => _hub.StopAsync();

    /// <inheritdoc/>
    public Task<string?> Encode(string templateId, WorkerCredentialBase credential, bool waitRemoval = true) => _hub.InvokeAsync<string?>("Encode", templateId, credential, waitRemoval);

    /// <inheritdoc/>
    public Task<string?> EncodeFromQueue(string templateId, string itemId, bool waitRemoval = true) => _hub.InvokeAsync<string?>("EncodeFromQueue", templateId, itemId, waitRemoval);
}
