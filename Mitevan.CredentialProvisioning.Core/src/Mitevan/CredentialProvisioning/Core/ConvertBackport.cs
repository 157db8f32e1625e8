namespace Mitevan.CredentialProvisioning.Core;

/// <summary>
/// Hexadecimal conversions of <see cref="Convert" /> for the frameworks that lack them.
/// </summary>
public static class ConvertBackport
{
    /// <summary>
    /// Converts hexadecimal text, in either case, to bytes.
    /// </summary>
    /// <exception cref="FormatException">The length is odd or a character is not hexadecimal.</exception>
    public static byte[] FromHexString(string s)
    {
        if (s.Length % 2 != 0)
            throw new FormatException("The hexadecimal string has an odd length.");

        var result = new byte[s.Length / 2];
        for (var i = 0; i < result.Length; i++)
            result[i] = (byte)((HexValue(s[2 * i]) << 4) | HexValue(s[2 * i + 1]));
        return result;
    }

    /// <summary>
    /// Converts bytes to upper-case hexadecimal text.
    /// </summary>
    public static string ToHexString(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace("-", string.Empty);
    }

    private static int HexValue(char c)
    {
        return c switch
        {
            >= '0' and <= '9' => c - '0',
            >= 'a' and <= 'f' => c - 'a' + 10,
            >= 'A' and <= 'F' => c - 'A' + 10,
            _ => throw new FormatException($"`{c}` is not a hexadecimal character.")
        };
    }
}
