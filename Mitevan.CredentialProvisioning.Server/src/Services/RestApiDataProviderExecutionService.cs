using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Xml.Linq;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    /// <summary>
    /// Credential data provider execution service that issues REST API requests against remote systems to generate credential data.
    /// </summary>
    public class RestApiDataProviderExecutionService : CredentialDataProviderExecutionService<RestApiDataProvider>
    {
        private const string FIELD_BODY = "Body";
        private const string FIELD_HTTP_CODE = "HttpCode";

        protected readonly RestApiRequestExecutor _requestExecutor;

    public RestApiDataProviderExecutionService(RestApiDataProvider provider, ICredentialService credService, RestApiRequestExecutor requestExecutor, ILogger logger) : base(provider, credService, logger)
        {
            _requestExecutor = requestExecutor;
        }

        public override CredentialDataProviderTracker CreateTracker()
        {
            return new RestApiDataProviderTracker()
            {
                DataProvider = _provider,
                DataProviderId = _provider.Id,
            };
        }

        public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
        {
            if (tracker is RestApiDataProviderTracker)
            {
                SyncParameters(tracker);

                RestApiRequestConfiguration configuration = _provider.Request;

                string effectiveUri = SetParameters(configuration.Uri, tracker.Credential);
                string effectiveContent = SetParameters(configuration.Content, tracker.Credential);

                // A dry run, or a missing URI, sends nothing and writes no response fields.
                if (!string.IsNullOrEmpty(configuration.Uri) && !runDry)
                {
                    // Works on a copy so the provider's configuration keeps its unfilled values
                    // for later executions.
                    var resolved = configuration.Clone();
                    resolved.Uri = effectiveUri;
                    resolved.Content = effectiveContent;
                    resolved.AuthenticationUsername = SetParameters(configuration.AuthenticationUsername, tracker.Credential);
                    resolved.AuthenticationPassword = SetParameters(configuration.AuthenticationPassword, tracker.Credential);
                    resolved.AuthenticationToken = SetParameters(configuration.AuthenticationToken, tracker.Credential);
                    resolved.ApiKeyName = SetParameters(configuration.ApiKeyName, tracker.Credential);
                    resolved.ApiKeyValue = SetParameters(configuration.ApiKeyValue, tracker.Credential);

                    RestApiResponse response = await _requestExecutor.SendAsync(resolved);

                    // These are written before the configured response fields, so a response field
                    // named "Body" or "HttpCode" is written after them.
                    await SetToCredentialValues(tracker, FIELD_HTTP_CODE, response.StatusCode);
                    await SetToCredentialValues(tracker, FIELD_BODY, response.Body);

                    await SetResponseFields(tracker, response.Body);
                }
            }
        }

        /// <summary>
        /// Gets all the fields names that are provided in the current data provider configuration.
        /// </summary>
        public override async Task<string[]> GetFieldNames()
        {
            var fields = new List<string>(await base.GetFieldNames());
            // Add the response body field
            fields.Add(FIELD_BODY);
            // Add the HTTP status code
            fields.Add(FIELD_HTTP_CODE);

            return fields.ToArray();
        }

        /// <summary>
        /// Processes the response body and stores the specified response fields in the credential tracker data fields.
        /// </summary>
        private async Task SetResponseFields(CredentialDataProviderTracker tracker, string responseBody)
        {
            // A null list is treated as empty.
            foreach (string configured in _provider.ResponseFields ?? Array.Empty<string>())
            {
                // Parse the "FieldName=response.path" configuration entry
                int equalsIndex = configured.IndexOf('=');
                // "Token=data.access_token" gives field "Token" and path "data.access_token"; an
                // entry without "=" uses its own text as both.
                string fieldName = equalsIndex > 0 ? configured[..equalsIndex].Trim() : configured.Trim();
                string path = equalsIndex > 0 ? configured[(equalsIndex + 1)..].Trim() : fieldName;

                if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(path))
                    continue;

                string? value = ExtractResponseValue(responseBody, path);

                // A null value is still written, so a missing path is stored for the field.
                await SetToCredentialValues(tracker, fieldName, value);
            }
        }

        /// <summary>
        /// Extracts a single value from the response body.
        /// For JSON content a dot separated property path (e.g. "data.access_token") is resolved.
        /// For XML content the first element named like the last segment of a slash separated path (e.g. "response/data/access_token") is used.
        /// </summary>
        private static string? ExtractResponseValue(string responseBody, string path)
        {
            // Any body that isn't valid JSON falls through to the XML attempt; if that also fails,
            // the result is null.
            try
            {
                using JsonDocument document = JsonDocument.Parse(responseBody);
                JsonElement element = document.RootElement;

                // A leading "$" or "." is dropped and empty segments are skipped, so
                // "$.data.token" walks "data" then "token", and a bare "$" returns the whole root.
                foreach (string segment in path.TrimStart('$', '.').Split('.', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(segment, out element))
                        return null;
                }

                // String values are stored without quotes; numbers, booleans, objects and arrays
                // are stored as their raw JSON text.
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ToString();
            }
            catch (JsonException)
            {
                // Not a valid JSON content, try extracting a value from XML content
                try
                {
                    XDocument document = XDocument.Parse(responseBody);
                    // Only the last segment counts, so "response/data/token" matches the first
                    // "token" element at any depth, ignoring its namespace.
                    string localName = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Last();

                    XElement? element = document.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
                    return element?.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
