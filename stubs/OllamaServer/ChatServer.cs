// Stand-in for a language model served over the Ollama chat protocol (POST /api/chat, GET /api/tags,
// GET /api/version) on loopback. It does not think: its reply is built from the request's last user
// message. A description request ("Write a concise description ...") gets one sentence naming the
// template's fields; a planning request ("Create a concise implementation plan ...") gets one line per
// requested item; any other request gets a fragment template, in a ```json fence, of the type named by
// "[Type: RFID|Print|Biometric]", whose fields are the CamelCase words of the request (FirstName,
// EmployeeId ...). The instruction and schema files the server appends ("--- instruction: ..." and
// "--- JSON schema: ...") are not part of the request text.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OllamaServer;

public static class ChatServer
{
    /// <summary>Builds the server; the urls come from the arguments (--urls), default http://127.0.0.1:11434.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:11434");
        var app = builder.Build();
        app.MapGet("/api/version", () => Results.Json(new JsonObject { ["version"] = "0.0.0-standin" }));
        app.MapGet("/api/tags", () => Results.Json(new JsonObject { ["models"] = new JsonArray() }));
        app.MapPost("/api/chat", Chat);
        return app;
    }

    private static async Task Chat(HttpContext context)
    {
        var request = await JsonNode.ParseAsync(context.Request.Body);
        var model = request?["model"]?.GetValue<string>() ?? string.Empty;
        var message = request?["messages"]?.AsArray().LastOrDefault(m => m?["role"]?.GetValue<string>() == "user");
        var reply = Reply(message?["content"]?.GetValue<string>() ?? string.Empty);
        var stream = request?["stream"]?.GetValue<bool>() ?? true;

        context.Response.ContentType = stream ? "application/x-ndjson" : "application/json";
        var created = DateTime.UtcNow.ToString("o");
        if (stream)
        {
            await WriteLine(context, new JsonObject { ["model"] = model, ["created_at"] = created, ["message"] = Message(reply), ["done"] = false });
            reply = string.Empty;
        }
        await WriteLine(context, new JsonObject
        {
            ["model"] = model, ["created_at"] = created, ["message"] = Message(reply),
            ["done"] = true, ["done_reason"] = "stop", ["prompt_eval_count"] = 0, ["eval_count"] = 0,
        });
    }

    private static JsonObject Message(string content) => new() { ["role"] = "assistant", ["content"] = content };

    private static Task WriteLine(HttpContext context, JsonNode node) =>
        context.Response.WriteAsync(node.ToJsonString() + "\n");

    /// <summary>The reply to the user's text, as described at the top of this file.</summary>
    public static string Reply(string content)
    {
        var marker = content.IndexOf("\n--- ", StringComparison.Ordinal);
        var text = marker < 0 ? content : content[..marker];
        var type = Regex.Match(text, @"\[Type: (\w+)\]").Groups[1].Value;

        if (text.StartsWith("Write a concise description", StringComparison.Ordinal))
        {
            type = Regex.Match(text, @"Fragment type: (\w+)").Groups[1].Value;
            var names = Regex.Matches(text, "\"(?:name|fieldName)\"\\s*:\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value).Distinct().ToList();
            return names.Count == 0
                ? $"A {type} credential fragment template without fields."
                : $"A {type} credential fragment template with the fields {string.Join(", ", names)}.";
        }

        var fields = Regex.Matches(text, @"\b(?=\w*[a-z])[A-Z][a-z0-9]+(?:[A-Z][A-Za-z0-9]*)+\b").Select(m => m.Value).Distinct().ToList();
        if (text.StartsWith("Create a concise implementation plan", StringComparison.Ordinal))
            return string.Join("\n", new[] { "1. Read the card serial number." }
                .Concat(fields.Select((f, i) => $"{i + 2}. Write the field {f} in the application file.")));

        if (fields.Count == 0)
            fields.Add("Name");
        JsonNode template = type.ToUpperInvariant() switch
        {
            "RFID" => new JsonObject
            {
                ["firstAction"] = new JsonObject
                {
                    ["servicesBefore"] = new JsonArray(new JsonObject { ["$type"] = "CardSerialNumberService" }),
                    ["servicesAfter"] = new JsonArray(new JsonObject
                    {
                        ["$type"] = "PrepareAccessControlDataService",
                        ["formatDefinition"] = new JsonObject
                        {
                            ["$type"] = "Custom",
                            ["fields"] = new JsonArray(fields.Select(f => (JsonNode)new JsonObject { ["$type"] = "String", ["name"] = f }).ToArray()),
                        },
                    }),
                },
            },
            "BIOMETRIC" => new JsonObject
            {
                ["captures"] = new JsonArray(new[] { ("Webcam", "photo"), ("Signotec", "signature"), ("Morpho", "finger") }
                    .Where(c => text.Contains(c.Item2, StringComparison.OrdinalIgnoreCase))
                    .DefaultIfEmpty(("Webcam", "photo"))
                    .Select(c => (JsonNode)new JsonObject { ["$type"] = c.Item1, ["fieldName"] = c.Item1 + "Data" }).ToArray()),
            },
            _ => new JsonObject
            {
                ["sides"] = new JsonObject
                {
                    ["front"] = new JsonObject
                    {
                        ["fields"] = new JsonArray(fields.Select((f, i) => (JsonNode)new JsonObject
                        {
                            ["name"] = f, ["type"] = "text", ["x"] = 10, ["y"] = 10 + 20 * i,
                        }).ToArray()),
                    },
                },
            },
        };
        return "```json\n" + template.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) + "\n```";
    }
}
