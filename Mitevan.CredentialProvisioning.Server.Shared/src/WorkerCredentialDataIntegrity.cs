/*
 * Signs and verifies worker credential data with RSA, SHA-256 and PKCS#1 v1.5 padding.
 * LoadPrivateKey and LoadPublicKey convert a DER string to PEM before import and set the flag that
 * IsEnabled reports. Credentials are flattened to JSON, encoded as UTF-8, and their signatures are
 * carried as hex.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using Mitevan.CredentialProvisioning.Core.Crypto;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared;

public class WorkerCredentialDataIntegrity
{
    protected readonly RSA _crypto;

    /// <summary>
    /// Either loader sets this flag, so true does not show that a private key is present.
    /// </summary>
    protected bool _keyLoaded;

    public WorkerCredentialDataIntegrity()
    {
        _crypto = RSA.Create();
    }

    public virtual bool IsEnabled()
    {
        return _keyLoaded;
    }

    public void LoadPrivateKey(string derKey)
    {
        _crypto.ImportFromPem(derKey.ConvertFromDERToPEM(true));
        _keyLoaded = true;
    }

    public void LoadPublicKey(string derKey)
    {
        _crypto.ImportFromPem(derKey.ConvertFromDERToPEM(false));
        _keyLoaded = true;
    }

    public byte[] Sign(byte[] data)
    {
        return _crypto.SignData(
            data,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
    }

    public string Sign(WorkerCredentialBase credential)
    {
        var flat = FlatData(credential);
        var b = Encoding.UTF8.GetBytes(flat);
        // The signature comes back as uppercase hex, which Verify parses with FromHexString.
        return Convert.ToHexString(Sign(b));
    }

    public bool Verify(byte[] data, byte[] signature)
    {
        return _crypto.VerifyData(
            data,
            signature,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
    }

    public bool Verify(WorkerCredentialBase credential)
    {
        // A credential with no signature fails verification before reaching the hex parser.
        if (string.IsNullOrEmpty(credential.Signature))
            return false;

        var flat = FlatData(credential);
        var b = Encoding.UTF8.GetBytes(flat);

        return Verify(b, Convert.FromHexString(credential.Signature));
    }

    /// <summary>
    /// Signer and verifier must serialize Data with the same default options; the fields are taken
    /// in name order, so the order in which the values were loaded does not matter.
    /// </summary>
    protected string FlatData(WorkerCredentialBase credential)
    {
        // Dictionary data is copied into an ordinal-sorted dictionary so the key order is fixed.
        // Any other Data is serialized as it is.
        return credential.Data is IDictionary<string, object> data
            ? JsonSerializer.Serialize(new SortedDictionary<string, object>(data, StringComparer.Ordinal))
            : JsonSerializer.Serialize(credential.Data);
    }
}
