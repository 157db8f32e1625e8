/*
 * Runs the client's production path for an RFID fragment against the encoding worker started by
 * the class fixture. Produce does every step in order: it builds the worker through the client's
 * factory, connects, loads a fresh template and a key, queues a credential, produces it and reads
 * the item back, and it always disconnects. The tests then judge the returned state, the item's
 * data and the logged messages. Reader and card conditions are set through environment variables
 * and cleared after each test.
 */
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Services;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Xunit;

namespace Encoding.Client.Tests;

/// <summary>
/// An RFID fragment produced as the client's production does it: the client's worker factory builds
/// the encoding worker for the started worker stand-in, the fragment's template, keys and credential
/// go to the worker, and the worker encodes the queued credential through the reader stand-in.
/// </summary>
public class EncodingTests : IClassFixture<EncodingWorkerProcess>, IDisposable
{
    private readonly EncodingWorkerProcess _process;

    public EncodingTests(EncodingWorkerProcess process)
    {
        _process = process;
    }

    /// <summary>
    /// xUnit disposes the test class instance after each test, so clearing the variables here keeps
    /// a failing-reader case from carrying into the next test.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("LLA_READERS", null);
        Environment.SetEnvironmentVariable("LLA_CARD", null);
    }

    private async Task<(ProvisioningState State, WorkerCredentialBase? Item, List<ProductionLog> Messages)> Produce(string command, CancellationTokenSource? cancel = null)
    {
        // A minimal container holds just what ClientWorkerFactory needs in order to be resolved.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddOptions<DevicesConfig>();
        services.AddTransient<ClientWorkerFactory>();
        var factory = services.BuildServiceProvider().GetRequiredService<ClientWorkerFactory>();
        var worker = await factory.CreateWorker(new WorkerConfig { Address = _process.Address, ApiKey = EncodingWorkerProcess.ApiKey },
            new FragmentDescription { Type = FragmentDescription.TYPE_RFID });
        var messages = new List<ProductionLog>();
        // The handler is subscribed before Connect so that no message from connecting or producing
        // is missed.
        worker.MessageNotified += (_, m) => messages.Add(m);
        await worker.Connect();

        // A new template id on every call keeps runs apart, which is why HasTemplate must first
        // answer false.
        var templateId = Guid.NewGuid().ToString();
        Assert.False(await worker.API.HasTemplate(templateId));
        // The $$$ raw string keeps single braces as literal JSON while {{{command}}} is
        // interpolated. The card serial number service runs before the command, with an empty
        // prefix so its field keeps its bare name. The command's answer goes to the Identifier
        // field.
        await worker.API.LoadTemplate(templateId, JsonNode.Parse($$$"""
            {"firstAction": {"servicesBefore": [{"$type": "CardSerialNumberService", "fieldNamePrefix": ""}],
                             "command": "{{{command}}}", "fieldName": "Identifier"}}
            """)!);
        Assert.True(await worker.API.LoadKeys([new CredentialKey { Id = Guid.NewGuid(), Name = "Card key", Value = "00112233445566778899AABBCCDDEEFF" }]));
        dynamic data = new ExpandoObject();
        data.Name = "Ada";
        var itemId = (await worker.API.AddToQueue(templateId, new WorkerCredentialBase { Data = data, Label = "Ada" })).Id;

        WorkerCredentialBase? item = null;
        try
        {
            // The callback reads the queued item back from the worker, so item holds the data the
            // production wrote. If Produce throws, no tuple is returned but Disconnect still runs.
            var state = await worker.Produce(templateId, itemId, cancel ?? new CancellationTokenSource(), true,
                async () => item = await worker.API.GetFromQueue(templateId, itemId));
            return (state, item, messages);
        }
        finally
        {
            await worker.Disconnect();
        }
    }

    /// <summary>
    /// Values read back from the worker arrive as JsonElement and are read as strings, and a
    /// missing field gives null. The item itself is assumed to be set.
    /// </summary>
    private static string? Field(WorkerCredentialBase? item, string name) =>
        ((IDictionary<string, object>)item!.Data).TryGetValue(name, out var value) ? ((JsonElement)value).GetString() : null;

    [Fact]
    public async Task The_worker_encodes_the_queued_credential_through_the_reader_and_the_item_carries_the_chip_data()
    {
        var (state, item, messages) = await Produce("FFCA000004");

        Assert.Equal(ProvisioningState.Success, state);
        Assert.Equal("Ada", Field(item, "Name"));
        // Identifier holds the first eight hex digits of the card serial number shown in CSN.
        Assert.Equal("04A224C2D35E80", Field(item, "CSN"));
        Assert.Equal("04A224C2", Field(item, "Identifier"));
        Assert.Contains(messages, m => m.Message == "Card inserted.");
        Assert.DoesNotContain(messages, m => m.Level == "error");
    }

    [Fact]
    public async Task A_cancelled_job_ends_in_cancellation_and_not_as_completed()
    {
        var cancel = new CancellationTokenSource();
        // The token is cancelled before production starts. ThrowsAnyAsync also accepts derived
        // types such as TaskCanceledException.
        cancel.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Produce("FFCA000004", cancel));
    }

    [Theory]
    [InlineData("", null, "FFCA000000", "Cannot connect to the reader.")]
    [InlineData(null, "", "FFCA000000", "No card was inserted in time.")]
    [InlineData(null, null, "FFB0000404", "The card answered 6D00.")]
    public async Task A_failing_reader_call_ends_the_fragment_in_error_with_the_workers_message(string? readers, string? card, string command, string error)
    {
        // No reader attached; a reader with no card on it; a card that refuses the command.
        Environment.SetEnvironmentVariable("LLA_READERS", readers);
        Environment.SetEnvironmentVariable("LLA_CARD", card);

        var (state, item, messages) = await Produce(command);

        Assert.Equal(ProvisioningState.Error, state);
        Assert.Contains(messages, m => m.Level == "error" && m.Message == error);
        // On failure the item has no Identifier, which Field reports as null.
        Assert.Null(Field(item, "Identifier"));
    }
}
