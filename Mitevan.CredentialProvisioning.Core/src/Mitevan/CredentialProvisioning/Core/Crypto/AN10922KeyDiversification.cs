using System.Linq;
using System.Security.Cryptography;

namespace Mitevan.CredentialProvisioning.Core.Crypto;

/// <summary>
///     HJelper class to perform an NXP key diversification following the AN10922 papers.
///     See https://www.nxp.com/docs/en/application-note/AN10922.pdf for details.
/// </summary>
public static class AN10922KeyDiversification
{
    /// <summary>
    ///     Diversify an AES-128 key using an application-specific serial number or other custom diversification data.
    /// </summary>
    /// <param name="key">Base key in hexadecimal.</param>
    /// <param name="diversifier">Diversification data in hexadecimal.</param>
    /// <returns>Diversified key.</returns>
    public static string Diversify(string key, string diversifier)
    {
        // The 0x01 prefix byte is prepended before the MAC. A pad size of 32 means the prefix and
        // diversifier are padded to a multiple of 32 bytes.
        diversifier = "01" + diversifier;
        // Both the key and the diversifier must be valid hex; the result is a 16-byte key in hex.
        return ConvertBackport.ToHexString(AESCMAC(ConvertBackport.FromHexString(key), ConvertBackport.FromHexString(diversifier), 32));
    }

    /// <summary>
    /// Padding is off, so the data length must be a multiple of 16 bytes or the final block fails.
    /// </summary>
    private static byte[] AESEncrypt(byte[] key, byte[] iv, byte[] data)
    {
        using var ms = new MemoryStream();
        using var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;

        using var cs = new CryptoStream(ms, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write);
        cs.Write(data, 0, data.Length);
        cs.FlushFinalBlock();

        return ms.ToArray();
    }

    /// <summary>
    /// This is a one-bit left shift of the whole array as a big-endian number. The top bit of byte
    /// 0 is dropped.
    /// </summary>
    private static byte[] Rol(byte[] b)
    {
        var data = new byte[b.Length];
        byte carry = 0;

        // The loop runs from the last byte so that each byte's carried-out high bit goes into the
        // bit 0 of the byte before it.
        for (var i = b.Length - 1; i >= 0; i--)
        {
            ushort u = (ushort)(b[i] << 1);
            data[i] = (byte)((u & 0xff) + carry);
            carry = (byte)((u & 0xff00) >> 8);
        }

        return data;
    }

    /// <summary>
    ///     Compute an AES-CMAC.
    /// </summary>
    /// <param name="key">Key in binary.</param>
    /// <param name="data">Data to encrypt in binary.</param>
    /// <param name="padsize">Padding size.</param>
    /// <param name="iv">Initialization vector, optional.</param>
    /// <returns>Data encrypted.</returns>
    public static byte[] AESCMAC(byte[] key, byte[] data, int padsize = 16, byte[]? iv = null)
    {
        // The IV applies only to deriving the subkeys; the final pass always starts from a zero
        // IV.
        if (iv == null)
            iv = new byte[16];

        var zerosEncrypted = AESEncrypt(key, iv, new byte[16]);
        var k1 = Rol(zerosEncrypted);

        // If the shifted-out bit was 1, the constant 0x87 is XORed into the last byte, as for
        // AES-CMAC subkeys.
        if ((zerosEncrypted[0] & 0x80) == 0x80)
            k1[15] ^= 0x87;

        var k2 = Rol(k1);

        if ((k1[0] & 0x80) == 0x80)
            k2[15] ^= 0x87;

        // xor, on a copy so that the caller's buffer stays as it was
        if (data.Length != 0 && data.Length % padsize == 0)
        {
            data = (byte[])data.Clone();
            for (var i = 0; i < k1.Length; i++)
                data[^(k1.Length - i)] ^= k1[i];
        }
        else
        {
            // Otherwise the input is padded with 0x80 and zeros up to the next multiple; empty
            // input gets one full pad block. Its last 16 bytes are XORed with K2.
            var pad = new byte[padsize - (data.Length % padsize)];
            pad[0] = 0x80;
            data = [.. data.Concat(pad.AsEnumerable())];

            for (var i = 0; i < k2.Length; i++)
                data[^(k2.Length - i)] ^= k2[i];
        }

        var encrypted = AESEncrypt(key, new byte[16], data);
        var result = new byte[16];

        // The MAC is the last ciphertext block of the CBC pass.
        Array.Copy(encrypted, encrypted.Length - result.Length, result, 0, result.Length);
        return result;
    }
}
