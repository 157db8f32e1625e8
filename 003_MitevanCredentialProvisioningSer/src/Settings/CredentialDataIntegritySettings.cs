namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "CredentialDataIntegrity" section: signing of the credentials' data.
/// </summary>
public class CredentialDataIntegritySettings
{
    public bool Enabled { get; set; }

    /// <summary>PEM private key (inline).</summary>
    public string PrivateKey { get; set; }
    /// <summary>Path to a file containing the PEM private key.</summary>
    public string PrivateKeyFile { get; set; }
    /// <summary>PEM public key (inline).</summary>
    public string PublicKey { get; set; }
    /// <summary>Path to a file containing the PEM public key.</summary>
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
