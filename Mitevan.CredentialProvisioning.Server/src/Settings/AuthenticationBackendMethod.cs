namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Defines supported LDAP password validation methods.
/// </summary>
public enum AuthenticationBackendMethod
{
    /// <summary>
    /// Use the LDAP bind operation itself to validate the password.
    /// </summary>
    Internal = 0,

    /// <summary>
    /// Same as Internal: the bind itself validates the password.
    /// </summary>
    Active = Internal,

    /// <summary>
    /// Compare the provided password with the stored LDAP password value.
    /// </summary>
    Plain = 1,

    /// <summary>
    /// Compare an MD5 hash of the provided password with the stored LDAP hash.
    /// </summary>
    Md5 = 2,

    /// <summary>
    /// Compare a SHA-1 hash of the provided password with the stored LDAP hash.
    /// </summary>
    Sha1 = 3,

    /// <summary>
    /// Compare a SHA-256 hash of the provided password with the stored LDAP hash.
    /// </summary>
    Sha256 = 4
}
