/*
 * Sends one HTTP request built from a RestApiRequestConfiguration and returns its status code and
 * body as text. SendAsync creates a client, parses the method and then loops over attempts. Each
 * attempt builds a fresh message through CreateRequest, which applies the URI, the JSON body,
 * free-form header lines and the chosen authentication. Retries happen only for idempotent methods
 * and transient statuses. After the loop, an error status throws unless the configuration asks for
 * the code to be returned to the caller.
 */
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Represents the result of a REST API request.
/// </summary>
/// <param name="StatusCode">The HTTP status code returned by the server.</param>
/// <param name="Body">The response body returned by the server.</param>
public sealed record RestApiResponse(HttpStatusCode StatusCode, string Body);

/// <summary>
/// Executes HTTP requests described by a <see cref="RestApiRequestConfiguration"/>.
/// </summary>
public sealed class RestApiRequestExecutor
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<RestApiRequestExecutor> _logger;

    /// <summary>
    /// Creates a new REST API request executor.
    /// </summary>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="logger">The logger.</param>
    public RestApiRequestExecutor(IHttpClientFactory httpClientFactory, ILogger<RestApiRequestExecutor> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Sends a REST API request.
    /// </summary>
    /// <param name="request">The request configuration.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The REST API response.</returns>
    public async Task<RestApiResponse> SendAsync(RestApiRequestConfiguration request, CancellationToken cancellationToken = default)
    {
        // The client is disposed when the call ends. A TimeoutSeconds of zero or less keeps the
        // client's default timeout.
        using var client = CreateHttpClient(request.IgnoreInvalidSsl);
        if (request.TimeoutSeconds > 0)
            client.Timeout = TimeSpan.FromSeconds(request.TimeoutSeconds);

        var method = HttpMethod.Parse(request.HttpMethod.AsSpan());
        // Worked example: RetryCount 2 on GET gives 3 attempts, while the same count on POST gives
        // 1.
        var canRetry = request.RetryCount > 0 && IsRetryableMethod(method);
        var attempts = canRetry ? request.RetryCount + 1 : 1;
        var statusCode = HttpStatusCode.OK;
        var responseBody = string.Empty;

        for (var attempt = 0; attempt < attempts; attempt++)
        {
            // A new message is built for every attempt because an HttpRequestMessage cannot be
            // sent twice.
            using var httpRequest = CreateRequest(request, method);
            // Network errors, timeouts and cancellation throw out of the loop and are not retried;
            // only completed responses are checked.
            using var response = await client.SendAsync(httpRequest, cancellationToken);

            statusCode = response.StatusCode;
            responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            // The loop stops on success, when retries are off, on the last attempt, or on a status
            // that is not transient. For example, 404 ends the loop at once, while 503 is retried
            // after the delay.
            if (response.IsSuccessStatusCode || !canRetry || attempt == attempts - 1 || !IsTransientStatusCode(statusCode))
                break;

            if (request.RetryDelaySeconds > 0)
                await Task.Delay(TimeSpan.FromSeconds(request.RetryDelaySeconds), cancellationToken);
        }

        // Any status of 400 or above throws unless HandleHttpCode is set, in which case the caller
        // receives the error status and body.
        if ((int)statusCode >= 400 && !request.HandleHttpCode)
            throw new HttpRequestException($"The REST API request returned the error code `{statusCode}`.");

        _logger.LogDebug("REST notification returned HTTP {StatusCode}.", statusCode);

        return new RestApiResponse(statusCode, responseBody);
    }

    private HttpClient CreateHttpClient(bool ignoreInvalidSsl)
    {
        if (!ignoreInvalidSsl)
            return _httpClientFactory.CreateClient();

        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, _, _, _) => true
        };

        return new HttpClient(handler, disposeHandler: true);
    }

    private static HttpRequestMessage CreateRequest(RestApiRequestConfiguration options, HttpMethod method)
    {
        var uri = options.Uri ?? string.Empty;
        // For an API key in the query string, the name and value are escaped and appended to any
        // existing query, e.g. ?a=1 with key k and value v becomes ?a=1&k=v. The leading ? is
        // trimmed first so it is not doubled.
        if (options.AuthenticationType == RestApiAuthenticationType.ApiKey && options.ApiKeyLocation == RestApiApiKeyLocation.QueryString)
        {
            var builder = new UriBuilder(uri);
            var separator = string.IsNullOrEmpty(builder.Query) ? string.Empty : "&";
            builder.Query = builder.Query.TrimStart('?') + separator + Uri.EscapeDataString(options.ApiKeyName ?? string.Empty) + "=" + Uri.EscapeDataString(options.ApiKeyValue ?? string.Empty);
            uri = builder.Uri.ToString();
        }

        var request = new HttpRequestMessage(method, uri);
        // A non-empty Content is sent as UTF-8 JSON unless a Content-Type header line below
        // overrides it.
        if (!string.IsNullOrEmpty(options.Content))
            request.Content = new StringContent(options.Content, Encoding.UTF8, "application/json");

        // HttpHeaders holds one Name: Value pair per line. Lines without a colon or with an empty
        // name are skipped. Only the first colon splits the line, so values may contain colons.
        foreach (var line in GetLines(options.HttpHeaders))
        {
            var separatorIndex = line.IndexOf(':');
            if (separatorIndex <= 0)
                continue;

            var name = line[..separatorIndex].Trim();
            var value = line[(separatorIndex + 1)..].Trim();
            // Content-Type belongs to the content headers, so it goes there when a body exists. A
            // malformed value makes MediaTypeHeaderValue.Parse throw.
            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content is not null)
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
            else
                request.Headers.TryAddWithoutValidation(name, value);
        }

        // Authentication is applied after the header lines. Basic encodes username:password as
        // UTF-8 and then Base64, with a missing part treated as empty. OAuth sends the token as a
        // Bearer value. A header API key is added under its configured name.
        switch (options.AuthenticationType)
        {
            case RestApiAuthenticationType.Basic:
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((options.AuthenticationUsername ?? string.Empty) + ":" + (options.AuthenticationPassword ?? string.Empty)));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                break;

            case RestApiAuthenticationType.OAuth:
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", options.AuthenticationToken);
                break;

            case RestApiAuthenticationType.ApiKey:
                if (options.ApiKeyLocation == RestApiApiKeyLocation.HttpHeader)
                    request.Headers.TryAddWithoutValidation(options.ApiKeyName ?? string.Empty, options.ApiKeyValue ?? string.Empty);
                break;
        }

        return request;
    }

    /// <summary>
    /// Splitting on both CR and LF handles either line ending; empty pieces are dropped and the
    /// rest are trimmed.
    /// </summary>
    private static IEnumerable<string> GetLines(string? value) => (value ?? string.Empty)
        .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
        .Select(line => line.Trim());

    /// <summary>
    /// Only GET, HEAD, PUT and DELETE are retried, since HTTP defines repeating them as having no
    /// extra effect; POST and PATCH run once.
    /// </summary>
    private static bool IsRetryableMethod(HttpMethod method) => method == HttpMethod.Get || method == HttpMethod.Head || method == HttpMethod.Put || method == HttpMethod.Delete;

    /// <summary>
    /// Transient means 408, 429 or any status of 500 and above.
    /// </summary>
    private static bool IsTransientStatusCode(HttpStatusCode statusCode) => statusCode == HttpStatusCode.RequestTimeout || statusCode == HttpStatusCode.TooManyRequests || (int)statusCode >= 500;
}
