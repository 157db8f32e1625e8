/*
 * Hosts a minimal ASP.NET Core app on a loopback port chosen by the operating system and answers
 * the worker routes the server calls. Every request except /auth must carry a bearer token issued
 * by /auth, so the server has to sign in with the API key before any other call succeeds. What the
 * server sends is kept in public concurrent collections (tokens with their context, templates with
 * revisions, keys, queued credentials) that tests read after the server has acted. The app starts
 * synchronously in the constructor, so Address is set when construction returns.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Server.Tests;

/// <summary>
/// A worker server on loopback answering the routes of 011's IWorkerAPI that the server's GetWorker
/// calls: it signs in with its API key, keeps the templates, keys and queue items it is given, and
/// refuses calls without one of its tokens.
/// </summary>
public sealed class LoopbackWorker : IDisposable
{
    public const string ApiKey = "loopback-worker-key";

    private readonly WebApplication _app;

    public LoopbackWorker()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system pick a free port; the actual address is read back from
        // Urls after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        // JSON as the server's worker client writes it (enum names).
        builder.Services.ConfigureHttpJsonOptions(options =>
            options.SerializerOptions.Converters.Add(LCPSerializationHelper.CreateSerializerOptions().Converters.Single()));
        _app = builder.Build();
        // Runs before every mapped route; the header is compared after dropping the Bearer prefix,
        // and a missing header gives an empty string, which no issued token matches.
        _app.Use(async (context, next) =>
        {
            var authorized = context.Request.Path == "/auth"
                || Tokens.Contains(context.Request.Headers.Authorization.ToString().Replace("Bearer ", ""));
            if (!authorized)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });
        // A wrong key gives 401; the right key issues a new random token valid for an hour and
        // records the request's context, null when none is sent.
        _app.MapPost("/auth", (AuthenticateWithAPIKeyRequest request) =>
        {
            if (request.ApiKey != ApiKey)
                return Results.Unauthorized();
            var token = new AuthenticationToken { TokenValue = Guid.NewGuid().ToString("N"), Expiration = DateTime.UtcNow.AddHours(1) };
            Tokens.Add(token.TokenValue);
            TokenContexts[token.TokenValue] = request.Context?.ToString();
            return Results.Ok(token);
        });
        // True only when the template is stored with exactly the given revision; a missing
        // revision matches only a template stored without one.
        _app.MapGet("/template/{templateId}/check", (string templateId, long? revision) =>
            Templates.TryGetValue(templateId, out var template) && template.Revision == revision);
        // Keeps the raw JSON body, replacing any earlier template with the same id.
        _app.MapPost("/template/{templateId}", (string templateId, long? revision, [FromBody] JsonElement template) =>
        {
            Templates[templateId] = (template, revision);
            return new ObjectIdResponse<string> { Id = templateId };
        });
        // Each call replaces the whole key list rather than adding to it.
        _app.MapPost("/keys", (CredentialKey[] keys) =>
        {
            Keys = keys;
            return true;
        });
        // Each queued credential gets a new random id, returned to the caller and used as its key
        // in Queue.
        _app.MapPost("/template/{templateId}/queue", (string templateId, WorkerCredentialBase credential) =>
        {
            var id = Guid.NewGuid().ToString("N");
            Queue[id] = (templateId, credential);
            return new ObjectIdResponse<string> { Id = id };
        });
        _app.StartAsync().GetAwaiter().GetResult();
        // Single holds because exactly one URL was configured.
        Address = _app.Urls.Single();
    }

    public string Address { get; }

    public ConcurrentBag<string> Tokens { get; } = [];

    public ConcurrentDictionary<string, string?> TokenContexts { get; } = new();

    public ConcurrentDictionary<string, (JsonElement Content, long? Revision)> Templates { get; } = new();

    public CredentialKey[] Keys { get; private set; } = [];

    public ConcurrentDictionary<string, (string TemplateId, WorkerCredentialBase Credential)> Queue { get; } = new();

    /// <summary>
    /// Blocks until the app is stopped and disposed.
    /// </summary>
    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
