using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client;
using Mitevan.CredentialProvisioning.Worker.API;
using Xunit;

namespace Encoding.Client.Tests;

/// <summary>
/// The encoding worker's reader hub, played by the test: EncodeFromQueue answers a process id, then
/// the script drives the client's readers through client results and ends the process.
/// </summary>
public class ReaderTestHub(IHubContext<ReaderTestHub> context) : Hub
{
    public static readonly ConcurrentQueue<string> Calls = new();
    public static Func<ISingleClientProxy, string, Task> Script = (_, _) => Task.CompletedTask;

    public string EncodeFromQueue(string templateId, string itemId, bool waitRemoval)
    {
        Calls.Enqueue($"EncodeFromQueue {templateId} {itemId} {waitRemoval}");
        var processId = Guid.NewGuid().ToString();
        // Client results cannot be awaited inside the hub method itself, so the script runs after it.
        var caller = context.Clients.Client(Context.ConnectionId);
        _ = Task.Run(() => Script(caller, processId));
        return processId;
    }
}

public class EncodingWorkerTests : IAsyncLifetime
{
    private WebApplication _worker = null!;
    private string _address = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Services.AddSignalR();
        _worker = builder.Build();
        _worker.MapHub<ReaderTestHub>("/reader");
        await _worker.StartAsync();
        _address = _worker.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public async Task DisposeAsync() => await _worker.DisposeAsync();

    private EncodingWorker CreateWorker()
    {
        // The hub connection as the client's worker factory builds it for an RFID fragment.
        var hub = new ReaderHub(new HubConnectionBuilder()
            .WithUrl($"{_address}/reader")
            .AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)))
            .Build());
        hub.Client.InitReaders(new LLAConfig { Enabled = true }, new LLAConfig());
        ReaderTestHub.Calls.Clear();
        return new EncodingWorker(null!, hub);
    }

    [Fact]
    public async Task EncodingFromTheQueueRunsTheWorkersReaderCommandsAndEndsWithItsState()
    {
        ReaderTestHub.Script = async (client, processId) =>
        {
            ReaderTestHub.Calls.Enqueue("ConnectToReader " + await client.InvokeAsync<bool>("ConnectToReader", "", CancellationToken.None));
            ReaderTestHub.Calls.Enqueue("GetDeviceType " + await client.InvokeAsync<string>("GetDeviceType", "", CancellationToken.None));
            await client.SendAsync("NotifyProcessCompleted", processId, ProvisioningState.Completed);
        };
        using var worker = CreateWorker();
        var completions = 0;
        await worker.Connect();

        var state = await worker.Produce("tpl-1", "item-1", new CancellationTokenSource(), true, () => { completions++; return Task.CompletedTask; });

        Assert.Equal(ProvisioningState.Completed, state);
        Assert.Equal(1, completions);
        Assert.Equal(new[] { "EncodeFromQueue tpl-1 item-1 True", "ConnectToReader True", "GetDeviceType PCSC" }, ReaderTestHub.Calls.ToArray());
        await worker.Disconnect();
    }

    [Fact]
    public async Task AnErrorFromTheWorkerFailsTheFragmentAndIsReportedAsAnErrorMessage()
    {
        ReaderTestHub.Script = async (client, processId) =>
        {
            // The reader stand-in never sees a card, so the wait for one times out.
            ReaderTestHub.Calls.Enqueue("WaitCardInsertion " + await client.InvokeAsync<bool>("WaitCardInsertion", "", 200u, CancellationToken.None));
            await client.SendAsync("NotifyError", processId, "No card inserted.");
        };
        using var worker = CreateWorker();
        var messages = new List<ProductionLog>();
        worker.MessageNotified += (_, m) => messages.Add(m);
        await worker.Connect();

        var state = await worker.Produce("tpl-1", "item-2", new CancellationTokenSource(), false);

        Assert.Equal(ProvisioningState.Failed, state);
        Assert.Contains("WaitCardInsertion False", ReaderTestHub.Calls);
        Assert.Contains(messages, m => m.Level == "error" && m.Message == "No card inserted.");
        Assert.Contains(messages, m => m.Level == "info" && m.Message == "Please insert the card.");
        await worker.Disconnect();
    }
}
