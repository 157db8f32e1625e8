namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Defines the scope in which a credential key is defined.
/// </summary>
public enum CredentialKeyScope
{
    /// <summary>
    ///     Represents a key that is defined in tenant scope.
    /// </summary>
    Template,

    /// <summary>
    ///     Represents a key that is defined in credential scope.
    /// </summary>
    Credential,

    /// <summary>
    ///     Represents a key that is private to the LCP service.
    /// </summary>
    Internal,

    // The names below are the same scopes as the server names them.
    Global = Template,
    Volatile = Credential
}
