namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "CredentialDataIntegrity" section: signing of the credentials' data.
/// </summary>
public class CredentialDataIntegritySettings
{
    public bool Enabled { get; set; }

    /// <summary>
    /// The RSA private key (PKCS#1), DER in base64, i.e. the body of a "RSA PRIVATE KEY" PEM block
    /// (inline). Signing needs it.
    /// </summary>
    public string PrivateKey { get; set; }
    /// <summary>Path to a file containing the base64 private key.</summary>
    public string PrivateKeyFile { get; set; }
    /// <summary>The RSA public key (PKCS#1), DER in base64 (inline); used only without a private key.</summary>
    public string PublicKey { get; set; }
    /// <summary>Path to a file containing the base64 public key.</summary>
    public string PublicKeyFile { get; set; }

    /// <summary>
    /// The inline key wins over the file; null when neither is set or the file does not exist.
    /// </summary>
    public string GetPrivateKey() => Read(PrivateKey, PrivateKeyFile);

    public string GetPublicKey() => Read(PublicKey, PublicKeyFile);

    private static string Read(string inline, string file) =>
        !string.IsNullOrEmpty(inline) ? inline :
        !string.IsNullOrEmpty(file) && System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null;
}
