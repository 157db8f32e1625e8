using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a Rest API data provider for the Credential Management application.
/// </summary>
public class RestApiDataProvider : CredentialDataProvider, ICredentialDataProviderWithParameters
{
    /// <summary>
    /// The discriminator for the Rest API data provider.
    /// </summary>
    public const string DISCRIMINATOR = "restapi";

    /// <summary>
    /// Gets or sets the request configuration for this Rest API data provider.
    /// Captures all HTTP request-related settings including URI, headers, authentication, and TLS/SSL options.
    /// </summary>
    public RestApiRequestConfiguration Request { get; set; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RestApiDataProvider"/> class.
    /// </summary>
    public RestApiDataProvider()
    {
        // Set defaults on the Request property
        Request.HttpMethod = "GET";
        // The escaped braces produce the literal "%{PARAM0}" placeholder, which matches the one
        // parameter set below.
        Request.Uri = $"http://localhost:1234/api/GetSomething/%{{PARAM0}}";
        Parameters = 1;
        // Restates the 30-second default already given in RestApiRequestConfiguration.
        Request.TimeoutSeconds = 30;
        Request.RetryDelaySeconds = 1;
        Request.AuthenticationType = RestApiAuthenticationType.None;
        Request.ApiKeyLocation = RestApiApiKeyLocation.Header;
        // Starts with no response fields to extract.
        ResponseFields = [];
    }

    /// <summary>
    /// Gets or sets the parameters for the Rest API data provider.
    /// </summary>
    public uint Parameters { get; set; }

    /// <summary>
    /// Gets or sets the list of field names to extract from the API response.
    /// Supports nested fields using dot notation.
    /// </summary>
    public string[] ResponseFields { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;
}
