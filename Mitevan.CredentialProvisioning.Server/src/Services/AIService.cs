/*
 * Generates credential fragment templates and their descriptions through an injected IChatClient,
 * and serves prompt suggestions from a JSON file in the configured workspace. A template request
 * gets a type tag and, for some RFID requests, a planning call first. It then runs a loop of at
 * most two chat calls that accepts only a JSON object reply. GenerateAsync assembles each chat
 * call from the prompt, any binary attachments, workspace instruction Markdown files and a JSON
 * schema file, under a timeout linked to the caller's token. Provider failures, timeouts and
 * cancellations during generation come back as empty strings rather than exceptions.
 */
using System;
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class AIService : IAIService
    {
        private readonly IASettings _settings;
        private readonly IChatClient _chatClient;
        /// <summary>
        /// Shared by every chat call, so the same options apply to planning, template and
        /// description requests.
        /// </summary>
        private readonly ChatOptions _chatOptions;
        private readonly ILogger<AIService> _logger;
        /// <summary>
        /// Used only for WebRootPath when locating JSON schema files.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        public AIService(
            IOptions<IASettings> settings,
            IChatClient chatClient,
            IOptions<ChatOptions> chatOptions,
            ILogger<AIService> logger,
            IWebHostEnvironment environment)
        {
            // Missing options fall back to defaults instead of failing; the chat client may be
            // null and is checked on each generation call.
            _settings = settings?.Value ?? new IASettings();
            _chatClient = chatClient;
            _chatOptions = chatOptions?.Value ?? new ChatOptions();
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public async Task<IEnumerable<PromptSuggestion>> GetSuggestedPromptsAsync(string fragmentType, int prompts = 5, CancellationToken cancellationToken = default)
        {
            // A null from the loader covers no workspace, no file, no matching layout and a logged
            // read error; each of these becomes an empty list.
            var suggestions = await LoadCustomSuggestionsAsync(fragmentType, cancellationToken).ConfigureAwait(false)
                              ?? new List<PromptSuggestion>();
            // At least one item is requested: with 3 suggestions and prompts 5, Math.Min gives 3;
            // with prompts 0 or negative, Math.Max raises it to 1; with no suggestions, Take(1)
            // still returns nothing.
            return suggestions.Take(Math.Max(1, Math.Min(prompts, suggestions.Count))).ToList();
        }

        /// <summary>
        /// Accepts three layouts, tried in order: an object property named like fragmentType,
        /// ignoring case, that holds an array; an object's "suggestions" property; or a root array.
        /// For {"rfid": [...], "suggestions": [...]} and type RFID, the first layout wins.
        /// </summary>
        private async Task<List<PromptSuggestion>> LoadCustomSuggestionsAsync(string fragmentType, CancellationToken cancellationToken)
        {
            var workspacePath = GetWorkspacePath();
            if (workspacePath == null)
                return null;

            string filePath = Path.Combine(workspacePath, "suggestions", "fragment-templates.json");
            if (!File.Exists(filePath))
                return null;

            try
            {
                await using var stream = File.OpenRead(filePath);
                // Cancellation is not in the catch filter below, so an OperationCanceledException
                // from parsing reaches the caller instead of being logged.
                using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
                var root = document.RootElement;
                if (root.ValueKind == JsonValueKind.Object)
                {
                    foreach (var property in root.EnumerateObject())
                    {
                        // A property that matches the type but does not hold an array is passed
                        // over, which lets the "suggestions" fallback apply.
                        if (string.Equals(property.Name, fragmentType, StringComparison.OrdinalIgnoreCase) &&
                            property.Value.ValueKind == JsonValueKind.Array)
                        {
                            return JsonSerializer.Deserialize<List<PromptSuggestion>>(property.Value.GetRawText(), JsonOptions);
                        }
                    }

                    // Also accept {"suggestions": [...]}.
                    if (root.TryGetProperty("suggestions", out var generic))
                        return JsonSerializer.Deserialize<List<PromptSuggestion>>(generic.GetRawText(), JsonOptions);
                }

                if (root.ValueKind == JsonValueKind.Array)
                    return JsonSerializer.Deserialize<List<PromptSuggestion>>(root.GetRawText(), JsonOptions);
            }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                // Malformed JSON, including a "suggestions" value that cannot bind to a list, and
                // file access errors are logged and treated as no suggestions.
                _logger.LogWarning(ex, "Unable to read AI prompt suggestions from {FilePath}.", filePath);
            }

            // Reached when no layout matched, including an object root with neither a type
            // property nor "suggestions", or after a logged error.
            return null;
        }

        public Task<string> GenerateFragmentTemplateAsync(string fragmentType, string prompt, CancellationToken cancellationToken = default)
        {
            // Tags the prompt with the type: type Print and prompt "badge" give "[Type:
            // Print]\nbadge"; a null or empty type leaves the prompt unchanged.
            var finalPrompt = string.IsNullOrEmpty(fragmentType) ? prompt : "[Type: " + fragmentType + "]\n" + prompt;
            return GenerateFragmentTemplateWithValidationAsync(fragmentType, finalPrompt, null, cancellationToken);
        }

        public Task<string> GenerateFragmentTemplateAsync(string fragmentType, string prompt, PromptUploadContext uploadContext, CancellationToken cancellationToken = default)
        {
            // Uses the same tagging as the overload above, and passes the upload context so
            // attachments travel with the request.
            var finalPrompt = string.IsNullOrEmpty(fragmentType) ? prompt : "[Type: " + fragmentType + "]\n" + prompt;
            return GenerateFragmentTemplateWithValidationAsync(fragmentType, finalPrompt, uploadContext, cancellationToken);
        }

        public Task<string> GenerateFragmentTemplateDescriptionAsync(string fragmentType, string content, CancellationToken cancellationToken = default)
        {
            // The free-text reply is not validated as JSON; it is returned directly, or as an
            // empty string on any failure.
            var prompt = $"Write a concise description for this credential fragment template. Fragment type: {fragmentType}\nTemplate content:\n{content}";
            return GenerateAsync(prompt, fragmentType, cancellationToken);
        }

        /// <summary>
        /// Returns normalized JSON object text or an empty string; provider errors, timeouts and
        /// invalid output all end as an empty string.
        /// </summary>
        private async Task<string> GenerateFragmentTemplateWithValidationAsync(string fragmentType, string prompt, PromptUploadContext uploadContext, CancellationToken cancellationToken)
        {
            var finalPrompt = prompt;

            // Only RFID requests whose prompt mentions "application" get two stages: a planning
            // call first, whose text is then folded into the final prompt.
            if (string.Equals(fragmentType, "RFID", StringComparison.OrdinalIgnoreCase) &&
                prompt.Contains("application", StringComparison.OrdinalIgnoreCase))
            {
                var planPrompt = "Create a concise implementation plan for the RFID credential fragment template request below.\r\n" +
                    "Identify the required applications, files, keys, and their action order. Do not output JSON and do not omit any requested item.\r\n" +
                    "This plan will be used in a separate request that must output the complete JSON template.\r\n\r\nRequest:\r\n" + prompt;
                // The planning call carries the same attachments and its reply is not checked for
                // JSON. An empty plan, from failure, timeout or disabled AI, leaves the original
                // prompt in use. Each GenerateAsync call gets its own timeout, so this flow can
                // take up to three timeout periods.
                var implementationPlan = await GenerateAsync(planPrompt, fragmentType, uploadContext, cancellationToken).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(implementationPlan))
                {
                    finalPrompt = $"{prompt}\r\n\r\nImplementation plan produced for this request:\r\n{implementationPlan}\r\n\r\nUsing the request and plan above, return the complete JSON template. Include every application, file, key, and action. Do not summarize, abbreviate, truncate, or return markdown.";
                }
            }

            var currentUploadContext = uploadContext;
            var binaryFallbackAttempted = false;

            // At most two generation calls. The attachment fallback uses one of them: if attempt 1
            // is empty and falls back, attempt 2 is the last and gets no correction note.
            for (int attempt = 1; attempt <= 2; attempt++)
            {
                var response = await GenerateAsync(finalPrompt, fragmentType, currentUploadContext, cancellationToken).ConfigureAwait(false);

                // An empty reply with attachments and non-empty upload text is treated as the
                // provider rejecting binary content; the flag limits this to one try.
                if (string.IsNullOrWhiteSpace(response) &&
                    !binaryFallbackAttempted &&
                    currentUploadContext?.Attachments.Count > 0 &&
                    !string.IsNullOrWhiteSpace(currentUploadContext.Text))
                {
                    // A copy of the record with no attachments; the caller's context is left
                    // unchanged.
                    currentUploadContext = currentUploadContext with { Attachments = Array.Empty<PromptBinaryAttachment>() };
                    binaryFallbackAttempted = true;
                    _logger.LogWarning("AI provider did not accept binary Prompt attachments; retrying with Office/OpenDocument text fallback.");
                    continue;
                }

                if (TryNormalizeJson(response, out var json))
                {
                    return json;
                }

                // The correction is appended only after the first attempt, so the second request
                // carries the full prompt plus this note.
                if (attempt == 1)
                {
                    finalPrompt += "\nThe previous response was incomplete or invalid JSON. Generate the complete response again from the beginning and ensure all braces, brackets, strings, and requested actions are closed before finishing.";
                    _logger.LogWarning("AI template response was invalid or truncated; retrying once.");
                }
            }

            _logger.LogWarning("AI template response remained invalid after the allowed retry.");
            // An empty string is the failure signal to callers.
            return string.Empty;
        }

        /// <summary>
        /// Accepts only a JSON object, optionally wrapped in a Markdown code fence, and returns the
        /// trimmed text rather than a reserialized copy. For example, "```json\n{\"a\":1}\n```"
        /// yields {"a":1}. A fence with no closing ``` fails, because the last fence found is the
        /// opening one at index 0.
        /// </summary>
        private static bool TryNormalizeJson(string response, out string json)
        {
            json = string.Empty;
            if (string.IsNullOrWhiteSpace(response))
                return false;

            string candidate = response.Trim();
            if (candidate.StartsWith("```", StringComparison.Ordinal))
            {
                int firstNewLine = candidate.IndexOf('\n');
                int lastFence = candidate.LastIndexOf("```", StringComparison.Ordinal);
                if (firstNewLine < 0 || lastFence <= firstNewLine)
                    return false;
                candidate = candidate[(firstNewLine + 1)..lastFence].Trim();
            }

            try
            {
                using var document = JsonDocument.Parse(candidate);
                // Arrays and scalars are rejected even when they are valid JSON.
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                    return false;

                json = candidate;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Overload with no upload context; the description request uses it.
        /// </summary>
        private async Task<string> GenerateAsync(string prompt, string fragmentType, CancellationToken cancellationToken)
        {
            return await GenerateAsync(prompt, fragmentType, null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Every failure path returns an empty string instead of throwing: AI disabled, no chat
        /// client, caller cancellation, timeout, or any provider exception.
        /// </summary>
        private async Task<string> GenerateAsync(string prompt, string fragmentType, PromptUploadContext uploadContext, CancellationToken cancellationToken)
        {
            if (!_settings.Enabled)
            {
                _logger.LogInformation("AI generation is disabled in configuration.");
                return string.Empty;
            }

            if (_chatClient == null)
            {
                _logger.LogWarning("AI is enabled but no chat client is configured.");
                return string.Empty;
            }

            try
            {
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // A non-positive TimeoutSeconds is raised to one second. The linked source fires
                // on the caller's token or on this timeout, and the timeout covers reading context
                // files as well as the provider call.
                timeoutCts.CancelAfter(TimeSpan.FromSeconds(Math.Max(1, _settings.TimeoutSeconds)));

                // Content order is fixed: the prompt text, then attachments as binary DataContent,
                // then instruction files, then the schema.
                var contents = new List<AIContent> { new TextContent(prompt) };
                if (uploadContext?.Attachments != null)
                {
                    contents.AddRange(uploadContext.Attachments.Select(attachment => new DataContent(attachment.Data, attachment.MediaType)));
                }

                await AddPromptContextAsync(contents, fragmentType, timeoutCts.Token).ConfigureAwait(false);

                // Everything is sent as a single user message; no system message is added.
                var messages = new[] { new ChatMessage(ChatRole.User, contents) };
                var response = await _chatClient.GetResponseAsync(messages, _chatOptions, timeoutCts.Token).ConfigureAwait(false);
                return response.Text ?? string.Empty;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The filter treats cancellation as the caller's only when the caller's own token
                // is cancelled.
                _logger.LogInformation("AI generation was cancelled by the caller.");
                return string.Empty;
            }
            catch (OperationCanceledException)
            {
                // Any other cancellation, normally the linked timeout firing, is reported as a
                // timeout.
                _logger.LogWarning("AI generation exceeded the configured timeout of {TimeoutSeconds} seconds.", _settings.TimeoutSeconds);
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any other exception from the provider or from building the request is logged and
                // swallowed.
                _logger.LogError(ex, "Error while calling AI provider.");
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds instruction files when a workspace is set and has an instructions folder, then adds
        /// the schema for the type; the schema lookup does not depend on the workspace.
        /// </summary>
        private async Task AddPromptContextAsync(
            List<AIContent> contents,
            string fragmentType,
            CancellationToken cancellationToken)
        {
            var workspacePath = GetWorkspacePath();
            if (workspacePath != null)
            {
                var instructionsPath = Path.Combine(workspacePath, "instructions");
                if (Directory.Exists(instructionsPath))
                {
                    foreach (var path in GetRelevantInstructionPaths(instructionsPath, fragmentType))
                    {
                        await AddTextFileAsync(contents, path, "instruction", cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            var schemaPath = GetSchemaPath(fragmentType, _environment.WebRootPath);
            if (schemaPath != null)
            {
                await AddTextFileAsync(contents, schemaPath, "JSON schema", cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A blank WorkspacePath turns off both suggestion loading and instruction files. A
        /// non-blank value is returned as given, without checking that it exists.
        /// </summary>
        private string GetWorkspacePath()
        {
            if (string.IsNullOrWhiteSpace(_settings.WorkspacePath))
                return null;

            return _settings.WorkspacePath;
        }

        /// <summary>
        /// Picks Markdown files anywhere under the instructions folder whose name matches the fixed
        /// list, ignoring case, in list order. For type RFID the last entry is
        /// CredentialFragmentTemplate_RFID.md. Same-named files in several subfolders are all
        /// included, and other .md files are ignored.
        /// </summary>
        private static IEnumerable<string> GetRelevantInstructionPaths(string instructionsPath, string fragmentType)
        {
            var normalizedTypes = new[] { "common.md", "default.md", "general.md", "shared.md",
                "CredentialFragmentTemplate.md", $"CredentialFragmentTemplate_{fragmentType}.md" };

            var files = Directory.EnumerateFiles(instructionsPath, "*.md", SearchOption.AllDirectories)
                                 .ToLookup(Path.GetFileName, StringComparer.OrdinalIgnoreCase);

            // A name with no match adds nothing, because a lookup returns an empty sequence for a
            // missing key; Distinct drops paths that appear twice.
            return normalizedTypes.SelectMany(fileName => files[fileName]).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only RFID and Print have schema files; any other type returns null. For each candidate,
        /// the web-root copy is tried before the copy under the application base directory, and the
        /// first existing file wins.
        /// </summary>
        private static string GetSchemaPath(string fragmentType, string webRootPath)
        {
            string[] candidates = Array.Empty<string>();
            if (string.Equals(fragmentType, "RFID", StringComparison.OrdinalIgnoreCase))
            {
                candidates = new[] { Path.Combine("wwwroot", "lib", "js-rfidtemplate", "json-schema.json") };
            }
            else if (string.Equals(fragmentType, "Print", StringComparison.OrdinalIgnoreCase))
            {
                candidates = new[] { Path.Combine("wwwroot", "lib", "js-cardeditor", "json-schema.json") };
            }

            // GetRelativePath strips the leading wwwroot, so
            // wwwroot/lib/js-cardeditor/json-schema.json becomes
            // lib/js-cardeditor/json-schema.json under WebRootPath; a blank WebRootPath gives
            // null, which is filtered out.
            return candidates
                .SelectMany(path => new[]
                {
                    string.IsNullOrWhiteSpace(webRootPath)
                        ? null
                        : Path.Combine(webRootPath, Path.GetRelativePath("wwwroot", path)),
                    Path.Combine(AppContext.BaseDirectory, path)
                })
                .Where(path => path != null)
                .Select(path => path!)
                .FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Appends the file as text under a "--- kind: name ---" header. Read and access errors are
        /// logged and the file is skipped, so one unreadable file does not stop generation.
        /// Cancellation is rethrown so GenerateAsync can classify it as caller cancellation or
        /// timeout.
        /// </summary>
        private async Task AddTextFileAsync(List<AIContent> contents, string filePath, string kind, CancellationToken cancellationToken)
        {
            try
            {
                var text = await File.ReadAllTextAsync(filePath, cancellationToken).ConfigureAwait(false);
                contents.Add(new TextContent($"\n--- {kind}: {Path.GetFileName(filePath)} ---\n{text}"));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.LogWarning(ex, "Unable to attach AI context file {FilePath}.", filePath);
            }
        }

        /// <summary>
        /// Case-insensitive matching lets suggestion files use any casing for property names.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

    }
}
