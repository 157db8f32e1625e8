// Stand-in for the RFID encoding worker (see Program.cs): its templates, keys, queue and tokens,
// and the encoding process that drives a client's reader.
//
// A template is the server's RFID fragment template. Its firstAction runs its servicesBefore, sends
// its "command" (hex) to the card and keeps the answer's data (hex, without the status word) in the
// item's field "fieldName", then runs its servicesAfter. Of the services, CardSerialNumberService
// writes the chip identifier to the field "{fieldNamePrefix}CSN"; the others are not run here.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace EncodingWorker;

public class Worker(string? apiKey, uint insertionTimeout, uint removalTimeout)
{
    /// <summary>The RFID reader's alias on the client.</summary>
    private const string Reader = "";

    private readonly ConcurrentDictionary<string, DateTime> _tokens = new();

    public ConcurrentDictionary<string, JsonNode> Templates { get; } = new();

    public ConcurrentDictionary<string, JsonObject> Keys { get; } = new();

    public ConcurrentDictionary<(string TemplateId, string ItemId), JsonObject> Queue { get; } = new();

    /// <summary>A token for the worker's API key; null for any other key.</summary>
    public AuthenticationToken? Authenticate(string? key)
    {
        if (string.IsNullOrEmpty(apiKey) || key != apiKey)
        {
            return null;
        }
        var token = new AuthenticationToken { TokenValue = Guid.NewGuid().ToString("N"), Expiration = DateTime.UtcNow.AddHours(1) };
        _tokens[token.TokenValue] = token.Expiration.Value;
        return token;
    }

    /// <summary>
    /// Without an API key every request passes; with one, a request needs an unexpired token as bearer
    /// header, or as access_token in the query (the hub's WebSockets).
    /// </summary>
    public bool IsAuthorized(HttpRequest request)
    {
        if (string.IsNullOrEmpty(apiKey))
        {
            return true;
        }
        var header = request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : request.Query["access_token"].ToString();
        return _tokens.TryGetValue(token, out var expiration) && expiration > DateTime.UtcNow;
    }

    public bool LoadKeys(JsonArray keys)
    {
        foreach (var key in keys.OfType<JsonObject>())
        {
            Keys[key["id"]?.ToString() ?? Guid.NewGuid().ToString()] = key.DeepClone().AsObject();
        }
        return true;
    }

    public string AddToQueue(string templateId, JsonObject credential)
    {
        var itemId = Guid.NewGuid().ToString();
        Queue[(templateId, itemId)] = credential;
        return itemId;
    }

    /// <summary>
    /// Encodes a queued item with the client's reader, then tells the client the process completed,
    /// or the error of the first call that failed.
    /// </summary>
    public async Task Encode(IReaderClient client, string processId, string templateId, string itemId, bool waitRemoval)
    {
        try
        {
            var template = Templates[templateId];
            var item = Queue[(templateId, itemId)];
            var data = item["data"] as JsonObject ?? (JsonObject)(item["data"] = new JsonObject());
            var action = template["firstAction"];

            Require(await client.ConnectToReader(Reader), "Cannot connect to the reader.");
            Require(await client.WaitCardInsertion(Reader, insertionTimeout), "No card was inserted in time.");
            Require(await client.ConnectToCard(Reader), "Cannot connect to the card.");
            var context = await client.CreateCardContext(Reader);
            var cardType = await client.GetCardType(Reader, context);
            var chipIdentifier = await client.GetChipIdentifier(Reader, context);
            Console.WriteLine($"Process {processId}: {cardType} card {chipIdentifier}.");

            RunServices(action?["servicesBefore"], data, chipIdentifier);
            if (action?["command"]?.GetValue<string>() is { } command)
            {
                var answer = await client.SendRawCmd(Reader, context, Convert.FromHexString(command));
                var status = answer.Length >= 2 ? Convert.ToHexString(answer[^2..]) : string.Empty;
                Require(status == "9000", $"The card answered {status}.");
                if (action["fieldName"]?.GetValue<string>() is { } field)
                {
                    data[field] = Convert.ToHexString(answer[..^2]);
                }
            }
            RunServices(action?["servicesAfter"], data, chipIdentifier);

            await client.DestroyCardContext(Reader, context);
            await client.DisconnectFromCard(Reader);
            if (waitRemoval)
            {
                await client.WaitCardRemoval(Reader, removalTimeout);
            }
            await client.DisconnectFromReader(Reader);
            Console.WriteLine($"Process {processId}: completed.");
            await client.NotifyProcessCompleted(processId, ProvisioningState.Completed);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Process {processId}: {e.Message}");
            await client.NotifyError(processId, e.Message);
        }
    }

    private static void RunServices(JsonNode? services, JsonObject data, string chipIdentifier)
    {
        foreach (var service in services?.AsArray() ?? new JsonArray())
        {
            if (service?["$type"]?.GetValue<string>() == "CardSerialNumberService")
            {
                data[(service["fieldNamePrefix"]?.GetValue<string>() ?? string.Empty) + "CSN"] = chipIdentifier;
            }
        }
    }

    private static void Require(bool done, string error)
    {
        if (!done)
        {
            throw new InvalidOperationException(error);
        }
    }
}
