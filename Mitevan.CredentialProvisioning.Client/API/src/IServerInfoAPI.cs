using Refit;

namespace Mitevan.CredentialProvisioning.API;

/// <summary>Server details; relative to "{server}/api/ServerInfo".</summary>
[Headers("Authorization: Bearer")]
public interface IServerInfoAPI
{
    /// <summary>The server's API version, e.g. "1.10.0"; answered without sign-in.</summary>
    [Get("/GetAPIVersion")]
    Task<string> GetAPIVersion();

    /// <summary>Attribute names the server's hook adds (e.g. CLIENT_MAINT_OPTIONAL).</summary>
    [Get("/GetAttributes")]
    Task<string[]> GetAttributes();
}
