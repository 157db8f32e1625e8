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
    ApiKey,

    // Sends the token as a bearer token.
    OAuth = Bearer
}

/// <summary>
///     Defines where the API key is sent.
/// </summary>
public enum RestApiApiKeyLocation
{
    Header,
    Query,
    None,

    // The names below are the same locations as the server names them.
    HttpHeader = Header,
    QueryString = Query
}
