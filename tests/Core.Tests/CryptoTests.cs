/*
 * Checks key operations against known test vectors: AES-128 diversification, AES-128 ECB
 * encryption and decryption, and AES-CMAC signing truncated to 8 bytes. It also checks RSA signing
 * with a named hash and the refusal of unsupported keys. Finally it checks that credential
 * signatures of WorkerCredentialDataIntegrity do not depend on the order of the data fields.
 */
using Mitevan.CredentialProvisioning.Core.Crypto;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using System.Security.Cryptography;
using Xunit;

namespace Core.Tests;

public class CryptoTests
{
    [Fact]
    public void Aes128DiversificationGivesTheApplicationNoteExample()
    {
        // AN10922 section 2.2.1: master key, then UID || AID || system identifier "NXP Abu".
        var key = AN10922KeyDiversification.Diversify("00112233445566778899AABBCCDDEEFF", "04B4C6B8AE61C74818A61221A83AA1BFA9");
        Assert.Equal("A8DD63A3B89D54B37CA802473FDA9175", key);
    }

    /// <summary>
    /// Builds a key held in the database store, the store these tests expect Run to accept.
    /// </summary>
    private static CredentialKey StoredKey(string type, string value) => new() { KeyType = type, KeyStoreType = "database", Value = value };

    [Fact]
    public void StoredKeyEncryptsDecryptsAndSigns()
    {
        var key = StoredKey("aes128", "000102030405060708090A0B0C0D0E0F");
        var plain = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");

        // ECB without padding maps one 16-byte block to one 16-byte block, so the cipher text can
        // be compared as a whole.
        var encrypt = new CryptoProperties { Operation = CryptoOperation.Encrypt, CipherMode = CipherMode.ECB, PaddingMode = PaddingMode.None };
        var cipher = encrypt.Run(key, plain);
        Assert.Equal("69C4E0D86A7B0430D8CDB78070B4C55A", Convert.ToHexString(cipher));

        var decrypt = new CryptoProperties { Operation = CryptoOperation.Decrypt, CipherMode = CipherMode.ECB, PaddingMode = PaddingMode.None };
        Assert.Equal(plain, decrypt.Run(key, cipher));
    }

    [Fact]
    public void SignIsTheTruncatedCmacOfTheDataAndLeavesTheDataAsItWas()
    {
        // RFC 4493 example 2.
        var key = StoredKey("aes128", "2B7E151628AED2A6ABF7158809CF4F3C");
        var data = Convert.FromHexString("6BC1BEE22E409F96E93D7E117393172A");
        var sign = new CryptoProperties { Operation = CryptoOperation.Sign };

        // Run returns the first 8 bytes of the 16-byte CMAC. A second run gives the same tag, and
        // the input bytes are unchanged afterwards.
        Assert.Equal("070A16B46B4D4144", Convert.ToHexString(sign.Run(key, data)));
        Assert.Equal("070A16B46B4D4144", Convert.ToHexString(sign.Run(key, data)));
        Assert.Equal("6BC1BEE22E409F96E93D7E117393172A", Convert.ToHexString(data));
        // Empty data is signed as well and gives its own fixed 8-byte tag.
        Assert.Equal("BB1D6929E9593728", Convert.ToHexString(sign.Run(key, [])));
    }

    [Fact]
    public void StoredRsaKeySignsWithTheNamedHash()
    {
        using var rsa = RSA.Create(2048);
        // The stored value is the base64 of the PKCS#1 RSAPrivateKey export.
        var key = StoredKey("rsa-private", Convert.ToBase64String(rsa.ExportRSAPrivateKey()));
        var data = "credential"u8.ToArray();

        var signature = new CryptoProperties { Operation = CryptoOperation.Sign, HashAlgorithm = "sha256" }.Run(key, data);

        // The signature must verify with SHA-256 and PKCS#1 v1.5 padding.
        Assert.True(rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        // With no HashAlgorithm the RSA sign throws; Assert.Throws requires exactly Exception, not
        // a subclass.
        Assert.Throws<Exception>(() => new CryptoProperties { Operation = CryptoOperation.Sign }.Run(key, data));
    }

    [Fact]
    public void KeysOutsideTheDatabaseOrEmptyOrOfUnknownTypeAreRefused()
    {
        var props = new CryptoProperties { Operation = CryptoOperation.Encrypt };
        // A key in the file store is NotSupported, an empty value throws a plain Exception, and an
        // unknown key type is NotSupported.
        Assert.Throws<NotSupportedException>(() => props.Run(new CredentialKey { KeyType = "aes128", KeyStoreType = "file", Value = "00" }, [1]));
        Assert.Throws<Exception>(() => props.Run(StoredKey("aes128", ""), [1]));
        Assert.Throws<NotSupportedException>(() => props.Run(StoredKey("ecc", "00"), [1]));
    }

    [Fact]
    public void CredentialSignatureDoesNotDependOnTheOrderOfItsFields()
    {
        using var rsa = RSA.Create(2048);
        var integrity = new WorkerCredentialDataIntegrity();
        integrity.LoadPrivateKey(Convert.ToBase64String(rsa.ExportRSAPrivateKey()));
        // Builds a credential whose Data is an ExpandoObject holding the fields in the order
        // given.
        static WorkerCredentialBase Credential(params (string Name, object Value)[] fields)
        {
            var data = new System.Dynamic.ExpandoObject();
            foreach (var (name, value) in fields)
                ((IDictionary<string, object>)data!)[name] = value;
            return new WorkerCredentialBase { Data = data };
        }

        var signed = Credential(("Name", "Ada"), ("Id", "7"));
        var loadedOtherwise = Credential(("Id", "7"), ("Name", "Ada"));
        // The signature of one field order is put on a credential with the same fields in the
        // other order, and must still verify.
        loadedOtherwise.Signature = integrity.Sign(signed);

        Assert.True(integrity.Verify(loadedOtherwise));
        ((IDictionary<string, object>)loadedOtherwise.Data)["Name"] = "Eve";
        Assert.False(integrity.Verify(loadedOtherwise));
    }
}
