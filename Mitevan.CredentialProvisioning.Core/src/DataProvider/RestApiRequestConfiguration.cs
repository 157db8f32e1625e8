using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Captures all configuration options for an HTTP REST API request.
/// This includes the method, URI, headers, body content, authentication, and network-related behaviors.
/// </summary>
public class RestApiRequestConfiguration
{
    /// <summary>
    /// Gets or sets the HTTP method used for the request (e.g., GET, POST, PUT).
    /// Defaults to POST.
    /// </summary>
    [Display(Name = "HttpMethod", ResourceType = typeof(Resources))]
    [MaxLength(32)]
    public string? HttpMethod { get; set; } = "POST";

    /// <summary>
    /// Gets or sets the destination URI for the request.
    /// </summary>
    [Display(Name = "Uri", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string? Uri { get; set; }

    /// <summary>
    /// Gets or sets the content to be sent in the body of the HTTP request.
    /// </summary>
    [Display(Name = "HttpContent", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string? Content { get; set; }

    /// <summary>
    /// Gets or sets custom HTTP headers to include with the request, formatted as a string.
    /// </summary>
    [Display(Name = "HttpHeaders", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string? HttpHeaders { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to handle or interpret specific HTTP response codes.
    /// </summary>
    [Display(Name = "HandleHttpCode", ResourceType = typeof(Resources))]
    public bool HandleHttpCode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether SSL certificate validation should be skipped, allowing invalid certificates.
    /// </summary>
    [Display(Name = "IgnoreInvalidSsl", ResourceType = typeof(Resources))]
    public bool IgnoreInvalidSsl { get; set; }

    /// <summary>
    /// Gets or sets the request timeout duration in seconds. Default is 30 seconds.
    /// </summary>
    [Display(Name = "TimeoutSeconds", ResourceType = typeof(Resources))]
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Gets or sets the authentication mechanism used when making the request.
    /// </summary>
    [Display(Name = "AuthenticationType", ResourceType = typeof(Resources))]
    public RestApiAuthenticationType AuthenticationType { get; set; }

    /// <summary>
    /// Gets or sets the username used for Basic Authentication.
    /// </summary>
    [Display(Name = "AuthenticationUsername", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string? AuthenticationUsername { get; set; }

    /// <summary>
    /// Gets or sets the password used for Basic Authentication.
    /// </summary>
    [Display(Name = "AuthenticationPassword", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string? AuthenticationPassword { get; set; }

    /// <summary>
    /// Gets or sets the token used for Token-based authentication (e.g., Bearer tokens).
    /// </summary>
    [Display(Name = "AuthenticationToken", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string? AuthenticationToken { get; set; }

    /// <summary>
    /// Gets or sets the name of the custom header or query parameter used for API key authentication.
    /// </summary>
    [Display(Name = "ApiKeyName", ResourceType = typeof(Resources))]
    [MaxLength(256)]
    public string? ApiKeyName { get; set; }

    /// <summary>
    /// Gets or sets the value of the API key used for API key-based authentication.
    /// </summary>
    [Display(Name = "ApiKeyValue", ResourceType = typeof(Resources))]
    [MaxLength(4000)]
    public string? ApiKeyValue { get; set; }

    /// <summary>
    /// Gets or sets the location (e.g., header or query string) where the API key should be sent.
    /// </summary>
    [Display(Name = "ApiKeyLocation", ResourceType = typeof(Resources))]
    public RestApiApiKeyLocation ApiKeyLocation { get; set; }

    /// <summary>
    /// Gets or sets the number of times the HTTP request should be retried on failure.
    /// </summary>
    [Display(Name = "RetryCount", ResourceType = typeof(Resources))]
    public int RetryCount { get; set; }

    /// <summary>
    /// Gets or sets the delay in seconds between retry attempts if the request fails.
    /// </summary>
    [Display(Name = "RetryDelaySeconds", ResourceType = typeof(Resources))]
    public int RetryDelaySeconds { get; set; }

    /// <summary>
    /// Creates a deep copy of this REST request configuration.
    /// </summary>
    public RestApiRequestConfiguration Clone() => new RestApiRequestConfiguration
        {
            HttpMethod = this.HttpMethod,
            Uri = this.Uri,
            Content = this.Content,
            HttpHeaders = this.HttpHeaders,
            HandleHttpCode = this.HandleHttpCode,
            IgnoreInvalidSsl = this.IgnoreInvalidSsl,
            TimeoutSeconds = this.TimeoutSeconds,
            AuthenticationType = this.AuthenticationType,
            AuthenticationUsername = this.AuthenticationUsername,
            AuthenticationPassword = this.AuthenticationPassword,
            AuthenticationToken = this.AuthenticationToken,
            ApiKeyName = this.ApiKeyName,
            ApiKeyValue = this.ApiKeyValue,
            ApiKeyLocation = this.ApiKeyLocation,
            RetryCount = this.RetryCount,
            RetryDelaySeconds = this.RetryDelaySeconds
        };
}
