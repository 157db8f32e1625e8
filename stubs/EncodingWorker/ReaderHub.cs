// Stand-in for the RFID encoding worker (see Program.cs): the reader hub that 002's ReaderHub
// connects to. An encoding call answers a process id at once; the process then runs on its own
// and calls back the client's reader through IReaderClient.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;

namespace EncodingWorker;

public class ReaderHub(Worker worker, IHubContext<ReaderHub, IReaderClient> context) : Hub<IReaderClient>, IReaderHub
{
    public Task<string> Encode(string templateId, WorkerCredentialBase credential, bool waitRemoval)
    {
        var item = JsonSerializer.SerializeToNode(credential, JsonSerializerOptions.Web)!.AsObject();
        return EncodeFromQueue(templateId, worker.AddToQueue(templateId, item), waitRemoval);
    }

    public Task<string> EncodeFromQueue(string templateId, string itemId, bool waitRemoval)
    {
        if (!worker.Queue.ContainsKey((templateId, itemId)))
        {
            throw new HubException($"No item `{itemId}` is queued for template `{templateId}`.");
        }
        var processId = Guid.NewGuid().ToString();
        // The client's answers can be awaited only outside this hub call, so the process runs on.
        var client = context.Clients.Client(Context.ConnectionId);
        _ = Task.Run(() => worker.Encode(client, processId, templateId, itemId, waitRemoval));
        return Task.FromResult(processId);
    }

    public Task<string> GetAPIVersion() => Task.FromResult("1.0.0");
}
