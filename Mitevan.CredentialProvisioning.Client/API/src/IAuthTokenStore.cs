namespace Mitevan.CredentialProvisioning.API;

/// <summary>Holds the bearer token of the signed-in user.</summary>
public interface IAuthTokenStore
{
    /// <summary>The token; empty or null when signed out.</summary>
    Task<string?> GetToken();

    void SetToken(string token);

    void ClearToken();
}
