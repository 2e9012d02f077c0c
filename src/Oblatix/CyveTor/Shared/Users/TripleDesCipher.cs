using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Encrypts the user secrets with Triple DES, using the key and IV set at start.
/// </summary>
public static class TripleDesCipher
{
    private static byte[]? _key;
    private static byte[]? _iv;

    /// <summary>
    /// The key is 24 bytes and the IV 8.
    /// </summary>
    internal static void SetKey(byte[] key, byte[] iv)
    {
        _key = key;
        _iv = iv;
    }

    public static string Encrypt(string plain)
    {
        using var des = Create();
        return Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(plain), _iv!));
    }

    /// <summary>
    /// Null when the text was not encrypted with this key.
    /// </summary>
    public static string? Decrypt(string cipher)
    {
        using var des = Create();
        try
        {
            return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(cipher), _iv!));
        }
        catch (Exception e) when (e is FormatException or CryptographicException)
        {
            return null;
        }
    }

    private static TripleDES Create()
    {
        var des = TripleDES.Create();
        des.Key = _key ?? throw new InvalidOperationException("Missing encryption key");
        return des;
    }
}
