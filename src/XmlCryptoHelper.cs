using System;
using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// Reads and writes the signing key and key blobs of a <see cref="SignedConfigEntry"/> as XML elements.
/// </summary>
internal static class XmlCryptoHelper
{
    public static RSACryptoServiceProvider xcn() => new RSACryptoServiceProvider();

    /// <summary>
    /// Loads the key written by <see cref="xcf"/> into the provider.
    /// </summary>
    public static void xcg(RSACryptoServiceProvider provider, XmlReader reader, string elementName)
    {
        provider.FromXmlString(reader.ReadElementString(elementName));
    }

    public static byte[] xcd(XmlReader reader, string elementName) => Convert.FromBase64String(reader.ReadElementString(elementName));

    public static void xcf(RSACryptoServiceProvider provider, XmlWriter writer, string elementName, bool includeSecrets)
    {
        writer.WriteElementString(elementName, provider.ToXmlString(includeSecrets));
    }
}
