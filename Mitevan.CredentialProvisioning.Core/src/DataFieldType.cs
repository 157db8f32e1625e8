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
    Boolean,

    /// <summary>
    /// A reference to binary data stored elsewhere.
    /// </summary>
    BlobRef,

    // The names below are the same types as the server and the client name them.
    Text = String,
    Number = SignedNumber,
    Integer = SignedNumber,
    Unsigned = UnsignedNumber,
    Blob = Binary,
    Printing = Boolean
}
