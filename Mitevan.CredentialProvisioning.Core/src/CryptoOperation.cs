namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Represents a cryptographic operation.
/// </summary>
public enum CryptoOperation
{
    /// <summary>
    ///     Represents ciphering operation.
    /// </summary>
    Encrypt,

    /// <summary>
    ///     Represents un-ciphering operation.
    /// </summary>
    Decrypt,

    /// <summary>
    ///     Represents a signing operation.
    /// </summary>
    Sign
}
