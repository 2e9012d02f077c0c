/*
 * Encrypts and decrypts XML with AES using a key and IV held in static fields. Both methods throw
 * InvalidOperationException until SetKey and SetIv have been called. Encryption saves the element
 * through a CryptoStream into a memory buffer. Decryption writes the ciphertext through a
 * decrypting CryptoStream and parses the plaintext it produces.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Security.Cryptography;

/// <summary>
/// Encrypts and decrypts data protection key XML with AES, using the key and IV set with <see cref="SetKey"/> and <see cref="SetIv"/>.
/// </summary>
internal static class XmlCipher
{
	private static Func<byte[]>? _keyForEncryption;
	private static Func<byte[]>? _ivForEncryption;
	
	internal static void SetKey(byte[] key) => _keyForEncryption = () => key;
	internal static void SetIv(byte[] iv) => _ivForEncryption = () => iv;

	public static byte[] EncryptXml(XElement input)
	{
		if (_keyForEncryption == null || _ivForEncryption == null)
		{
			throw new InvalidOperationException("Missing encryption key");
		}

		using var aes = Aes.Create();
		// The key must be 16, 24 or 32 bytes and the IV 16 bytes, or creating the transform
		// throws.
		using var encryptor = aes.CreateEncryptor(_keyForEncryption(), _ivForEncryption());
		using var stream = new MemoryStream();
		using (var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
		{
			input.Save(cryptoStream);
			// FlushFinalBlock writes the final padded block. Without it the buffer would hold
			// incomplete ciphertext.
			cryptoStream.FlushFinalBlock();
			
			stream.Position = 0;

			var result = stream.ToArray();

			return result;
		}
	}

	public static XElement DecryptXml(byte[] input)
	{
		if (_keyForEncryption == null || _ivForEncryption == null)
		{
			throw new InvalidOperationException("Missing encryption key");
		}
	
		using var aes = Aes.Create();
		using var decryptor = aes.CreateDecryptor(_keyForEncryption(), _ivForEncryption());
		using var stream = new MemoryStream();
		using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
		{
			cryptoStream.Write(input);
			// Removing the padding here throws when the key or data is wrong. FileXmlRepository
			// catches that and deletes the file.
			cryptoStream.FlushFinalBlock();
			
			// Rewinding is needed so XElement.Load reads the plaintext from its start.
			stream.Position = 0;

			var result = XElement.Load(stream);

			return result;
		}
	}
}
