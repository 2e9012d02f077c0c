/*
 * Stores data protection key XML as AES-encrypted files in a DataProtectionKeys folder under the
 * configured data directory, one file per friendly name. Writes encrypt through XmlCipher and
 * overwrite any file with the same name. Reads decrypt each top-level .xml file through XmlCipher.
 * Any file that fails to decrypt or parse is logged, deleted and left out of the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

/// <summary>
/// Saves data protection (encryption) keys as encrypted files inside the data directory.
/// </summary>
internal class FileXmlRepository : IXmlRepository
{
	private readonly IGlobalAppSettingsSnapshot _appSettings;
	private readonly ILogger _logger;

	public FileXmlRepository(IGlobalAppSettingsSnapshot appSettings, ILoggerFactory loggerFactory)
	{
		_appSettings = appSettings;
		_logger = loggerFactory.CreateLogger<CyveTorAuthenticationModule>();
	}

	/// <summary>
	/// Gets all keys.
	/// </summary>
	public IReadOnlyCollection<XElement> GetAllElements()
	{
		var directory = GetDirectory();
		// No directory means nothing has been stored yet, so reading returns an empty collection
		// rather than creating the directory.
		if (!directory.Exists)
		{
			return Array.Empty<XElement>();
		}

		// Each file is decrypted independently, and GetElement returns null for a failed file so
		// the Where drops it.
		return directory
			.EnumerateFileSystemInfos("*.xml", SearchOption.TopDirectoryOnly)
			.Select(GetElement)
			.Where(a => a != null)
			.Cast<XElement>()
			.ToArray();
	}

	public void StoreElement(XElement element, string friendlyName)
	{
		if (element == null)
		{
			throw new ArgumentNullException(nameof(element));
		}

		// Only ASCII letters, digits, '_' and '-' pass, so the name cannot hold dots or path
		// separators and the file stays in this directory. For example "key-1" passes but "../x"
		// throws.
		if (string.IsNullOrEmpty(friendlyName) || !friendlyName.All(IsSafeNameChar))
		{
			throw new InvalidOperationException($"Invalid friendly name: {friendlyName}");
		}

		var directory = GetDirectory();
		// Create does nothing when the directory already exists, so the first store sets up the
		// folder.
		directory.Create();
		var path = Path.Combine(directory.FullName, friendlyName + ".xml");
		File.WriteAllBytes(path, XmlCipher.EncryptXml(element));
		_logger.LogInformation($"Stored Saml {friendlyName} data protection (encryption) key to {path}");
	}

	private XElement? GetElement(FileSystemInfo file)
	{
		try
		{
			return XmlCipher.DecryptXml(File.ReadAllBytes(file.FullName));
		}
		catch (Exception e)
		{
			// Corrupted or something. Just wipe this.
			_logger.LogError(e, "Failed to read data protection key from {File}", file.FullName);
			// Deleting the unreadable file keeps later reads from failing on it again.
			File.Delete(file.FullName);
			return null;
		}
	}

	/// <summary>
	/// A new DirectoryInfo is built on each call, so the data directory setting is read each time.
	/// </summary>
	private DirectoryInfo GetDirectory() => new DirectoryInfo(Path.Combine(_appSettings.DataDir(), "DataProtectionKeys"));

	private static bool IsSafeNameChar(char c) => c is >= '0' and <= '9' or >= 'A' and <= 'Z' or >= 'a' and <= 'z' or '_' or '-';
}
