namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Defines how a random seed is combined with the provided password before hashed validation.
/// </summary>
public enum AuthenticationBackendSeed
{
    /// <summary>
    /// Do not use a seed.
    /// </summary>
    None = 0,

    /// <summary>
    /// Concatenate password and seed before hashing.
    /// </summary>
    Concat = 1
}
