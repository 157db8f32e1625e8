// Stand-in for the RFID encoding worker, the server program that encodes credentials on RFID cards
// through the client's readers (it is in no folder). It answers the worker routes that the client
// calls for an RFID fragment (011's IWorkerAPI: auth, template check and load, keys, queue
// add/get/delete) and hosts the reader hub at /reader (see ReaderHub.cs).
//
// Start (after building): dotnet stubs/EncodingWorker/bin/Debug/net10.0/EncodingWorker.dll
//   [--urls http://localhost:5100] [--api-key KEY] [--insertion-timeout MS] [--removal-timeout MS]
// With an API key, POST /auth trades it for a token that every other route and the hub then need;
// without one the routes are open. The timeouts are the waits it asks of the reader for a card to
// be laid on it (default 30000) and taken off it (default 10000).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using EncodingWorker;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls("http://localhost:5100");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var worker = new Worker(builder.Configuration["api-key"],
    uint.Parse(builder.Configuration["insertion-timeout"] ?? "30000"),
    uint.Parse(builder.Configuration["removal-timeout"] ?? "10000"));
builder.Services.AddSingleton(worker);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)));
builder.Services.AddSignalR().AddJsonProtocol(options =>
    options.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true)));

var app = builder.Build();

app.Use(async (context, next) =>
{
    if (context.Request.Path != "/auth" && !worker.IsAuthorized(context.Request))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapPost("/auth", (AuthenticateWithAPIKeyRequest request) =>
    worker.Authenticate(request.ApiKey) is { } token ? Results.Ok(token) : Results.Unauthorized());

app.MapGet("/template/{templateId}/check", (string templateId) => worker.Templates.ContainsKey(templateId));

app.MapPost("/template/{templateId}", (string templateId, JsonNode template) =>
{
    worker.Templates[templateId] = template;
    return new ObjectIdResponse<string> { Id = templateId };
});

app.MapPost("/key", (JsonObject key) => worker.LoadKeys(new JsonArray(key)));

app.MapPost("/keys", (JsonArray keys) => worker.LoadKeys(keys));

app.MapPost("/template/{templateId}/queue", (string templateId, JsonObject credential) =>
    worker.Templates.ContainsKey(templateId)
        ? Results.Ok(new ObjectIdResponse<string> { Id = worker.AddToQueue(templateId, credential) })
        : Results.NotFound());

app.MapGet("/template/{templateId}/queue/{itemId}", (string templateId, string itemId) =>
    worker.Queue.TryGetValue((templateId, itemId), out var item) ? Results.Ok(item) : Results.NotFound());

app.MapDelete("/template/{templateId}/queue/{itemId}", (string templateId, string itemId) =>
    worker.Queue.TryRemove((templateId, itemId), out _) ? Results.Ok() : Results.NotFound());

app.MapHub<ReaderHub>("/reader");

app.Run();
