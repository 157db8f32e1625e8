namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "AuthenticationBackend" section; used when User:AuthenticationBackend names "LDAP".
/// The directory itself is configured under AuthenticationBackend:Ldap.
/// </summary>
public class AuthenticationBackendSettings
{
    public AuthenticationBackendMethod Method { get; set; } = AuthenticationBackendMethod.Active;
    public AuthenticationBackendSeed Seed { get; set; }

    /// <summary>
    /// Property of the directory user whose value is the seed.
    /// </summary>
    public string SeedField { get; set; }

    public RoleMappingSettings RoleMapping { get; set; } = new();
}
