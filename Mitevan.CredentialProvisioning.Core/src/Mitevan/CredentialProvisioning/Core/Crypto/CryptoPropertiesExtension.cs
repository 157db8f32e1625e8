using System;
using System.Linq;
using System.Security.Cryptography;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Core.Crypto;

/// <summary>
///     Provides extension methods for <see cref="CryptoProperties" />.
/// </summary>
public static class CryptoPropertiesExtension
{
    /// <summary>
    ///     Performs a cryptographic operation according to the provided options and key.
    /// </summary>
    /// <param name="crypto">The cryptographic options.</param>
    /// <param name="key">The cryptographic key.</param>
    /// <param name="data">The input data.</param>
    /// <param name="iv">An initialization vector, optional.</param>
    /// <returns>The result of the cryptographic operation.</returns>
    /// <exception cref="NotSupportedException">The key store type must be `database`.</exception>
    /// <exception cref="Exception">The key value cannot be empty.</exception>
    public static byte[] Run(this CryptoProperties crypto, CredentialKey key, byte[] data, byte[]? iv = null)
    {
        // Only keys whose value is stored inline are handled; other store types are refused.
        if (key.KeyStoreType != "database")
            throw new NotSupportedException("The key store type must be `database`.");

        if (string.IsNullOrEmpty(key.Value))
            throw new Exception("The key value cannot be empty.");

        // Symmetric key types are tried first; RSA is tried only when the type is none of them.
        var algo = GetSymmetricAlgorithm(key);

        // Symmetric algorithm.
        if (algo != null)
        {
            // Padding and mode are overridden only when set; otherwise the algorithm defaults
            // apply.
            if (crypto.PaddingMode != null)
                algo.Padding = crypto.PaddingMode.Value;
            if (crypto.CipherMode != null)
                algo.Mode = crypto.CipherMode.Value;
            // Adjust IV.
            if (iv != null && algo.BlockSize > 0)
            {
                var v = new byte[algo.BlockSize / 8];

                Array.Copy(iv, v, iv.Length);
                if (iv.Length * 8 < algo.BlockSize)
                    v[iv.Length] = 0x80;
                algo.IV = v;
            }

            switch (crypto.Operation)
            {
                case CryptoOperation.Encrypt:
                    using (var encrypter = algo.CreateEncryptor())
                    {
                        return encrypter.TransformFinalBlock(data, 0, data.Length);
                    }

                case CryptoOperation.Decrypt:
                    using (var decrypter = algo.CreateDecryptor())
                    {
                        return decrypter.TransformFinalBlock(data, 0, data.Length);
                    }

                case CryptoOperation.Sign:
                    // The CMAC helper always uses AES, so signing with a 3DES key type fails when
                    // the key is applied. Without a given IV the subkeys come from a zero IV, not
                    // from the random IV the algorithm was created with.
                    var mac = AN10922KeyDiversification.AESCMAC(algo.Key, data, 16, iv != null ? algo.IV : null); // 16 is the actual block size for aes.
                    if (mac.Length < 8)
                        return mac;

                    // The signature is truncated to the first 8 bytes of the 16-byte CMAC.
                    var result = new byte[8];
                    Array.Copy(mac, result, 8);
                    return result;
                default:
                    throw new NotSupportedException("Unsupported cryptographic operation for the symmetric algorithm.");
            }
        }

        var aAlgo = GetAsymmetricAlgorithm(key);

        if (aAlgo != null)
        {
            switch (crypto.Operation)
            {
                case CryptoOperation.Encrypt:
                    return aAlgo.Encrypt(data, RSAEncryptionPadding.Pkcs1);
                case CryptoOperation.Decrypt:
                    return aAlgo.Decrypt(data, RSAEncryptionPadding.Pkcs1);
                case CryptoOperation.Sign:
                    if (string.IsNullOrEmpty(crypto.HashAlgorithm))
                        throw new Exception("A hash algorithm is required for signing operation.");
                    // The hash name is upper-cased, so "sha256" maps to SHA256.
                    return aAlgo.SignData(data, new HashAlgorithmName(crypto.HashAlgorithm?.ToUpperInvariant()!), RSASignaturePadding.Pkcs1);
                default:
                    throw new NotSupportedException("Unsupported cryptographic operation for the asymmetric algorithm.");
            }
        }

        throw new NotSupportedException("Unsupported cryptographic algorithm.");
    }

    private static SymmetricAlgorithm? GetSymmetricAlgorithm(CredentialKey key)
    {
        SymmetricAlgorithm? algo = null;

        // Key types are matched by exact, case-sensitive string; any other value returns null.
        if (key.KeyType == "aes128")
        {
            algo = Aes.Create();
            algo.KeySize = 128;
        }
        else if (key.KeyType == "aes256")
        {
            algo = Aes.Create();
            algo.KeySize = 256;
        }
        else if (key.KeyType == "2k3des")
        {
            algo = TripleDES.Create();
            algo.KeySize = 128;
        }
        else if (key.KeyType == "3k3des")
        {
            algo = TripleDES.Create();
            algo.KeySize = 192;
        }

        if (algo != null)
            algo.Key = ConvertBackport.FromHexString(key.Value!);

        return algo;
    }

    private static RSA? GetAsymmetricAlgorithm(CredentialKey key)
    {
        RSA? algo = null;
#if NETFRAMEWORK
        if (key.KeyType is "rsa-public" or "rsa-private")
            throw new PlatformNotSupportedException("RSA keys need .NET 5 or later.");
#else

        if (key.KeyType == "rsa-public")
        {
            algo = RSA.Create();
            // The stored value is Base64 DER and is wrapped as PEM before import.
            algo.ImportFromPem(ConvertFromDERToPEM(key.Value!));
        }
        else if (key.KeyType == "rsa-private")
        {
            algo = RSA.Create();
            algo.ImportFromPem(ConvertFromDERToPEM(key.Value!, true));
        }
#endif

        return algo;
    }

    /// <summary>
    ///     Convert from DER (PKCS#8) to PEM format.
    /// </summary>
    /// <param name="derKey">DER format encoded key, PKCS #8.</param>
    /// <param name="isPrivate">Indicates if the key is a private key.</param>
    /// <returns>Key in PEM format.</returns>
    public static string ConvertFromDERToPEM(this string derKey, bool isPrivate = false)
    {
        // The PEM labels are the PKCS#1 RSA labels, so the DER content must match that format for
        // import to work.
        var keyType = isPrivate ? "RSA PRIVATE KEY" : "RSA PUBLIC KEY";
        var pemKey = "-----BEGIN " + keyType + "-----\r\n";

        // The Base64 is decoded and re-encoded so that it is wrapped to PEM line lengths; invalid
        // Base64 throws here.
        pemKey += Convert.ToBase64String(Convert.FromBase64String(derKey), Base64FormattingOptions.InsertLineBreaks);
        pemKey += "-----END " + keyType + "-----";
        return pemKey;
    }
}
