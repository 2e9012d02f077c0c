using System;
using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// Reads and writes the signing key and key blobs of a <see cref="SignedConfigEntry"/> as XML elements.
/// </summary>
internal static class XmlCryptoHelper
{
    public static RSACryptoServiceProvider CreateSigningProvider() => new RSACryptoServiceProvider();

    /// <summary>
    /// Loads the key written by <see cref="WriteSigningKey"/> into the provider.
    /// </summary>
    public static void ReadSigningKey(RSACryptoServiceProvider provider, XmlReader reader, string elementName)
    {
        provider.FromXmlString(reader.ReadElementString(elementName));
    }

    public static byte[] ReadKeyBlob(XmlReader reader, string elementName) => Convert.FromBase64String(reader.ReadElementString(elementName));

    public static void WriteSigningKey(RSACryptoServiceProvider provider, XmlWriter writer, string elementName, bool includeSecrets)
    {
        writer.WriteElementString(elementName, provider.ToXmlString(includeSecrets));
    }
}
