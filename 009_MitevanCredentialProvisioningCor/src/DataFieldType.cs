namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Describe the handled data types.
/// </summary>
public enum DataFieldType
{
    /// <summary>
    /// These are the value types a data field may hold.
    /// </summary>
    String,
    SignedNumber,
    UnsignedNumber,
    Binary,
    Boolean
}
