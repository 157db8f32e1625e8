namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
///     Defines the supported REST API authentication schemes.
/// </summary>
public enum RestApiAuthenticationType
{
    /// <summary>
    /// None sends no credentials; the others set how the request authenticates.
    /// </summary>
    None,
    Basic,
    Bearer,
    ApiKey
}

/// <summary>
///     Defines where the API key is sent.
/// </summary>
public enum RestApiApiKeyLocation
{
    Header,
    Query
}
