/*
 * Turns a license key into a Base64 MD5 digest of its UTF-8 bytes, using one algorithm instance
 * shared by all calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.CyveTor.Server.Licensing;

public static class LicenseKeyHashGenerator
{
    private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

    public static string GenerateHash(string licenseKey)
    {
        var keyBytes = Encoding.UTF8.GetBytes(licenseKey);
        var hashName = HashAlgorithm.ComputeHash(keyBytes);
        return Convert.ToBase64String(hashName);
    }
}
