namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

/// <summary>
/// Base of the authentication requests.
/// </summary>
public class AuthenticateRequest
{
    /// <summary>
    /// Identifier of the client application asking for the token, written into the token.
    /// </summary>
    public string? ClientId { get; set; }
}
