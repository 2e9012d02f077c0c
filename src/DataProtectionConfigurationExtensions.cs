using System;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Configures file based data protection key storage on systems other than Windows. Keys are encrypted by <see cref="FileXmlRepository"/>, so the built-in key encryption is disabled with <see cref="NullXmlEncryptor"/>.
/// </summary>
internal static class DataProtectionConfigurationExtensions
{
	/// <summary>
	/// The container must already be able to resolve FileXmlRepository when the key management
	/// options are configured.
	/// </summary>
	public static void AddDataProtectionKeyStorage(this IServiceCollection services, IContainer container)
	{
		// Note: Windows keeps the default key storage
		if (OperatingSystem.IsWindows())
		{
			return;
		}

		services
			.AddDataProtection()
			.AddKeyManagementOptions(a =>
			{
				// Keys are encrypted by the repository itself
				a.XmlEncryptor = new NullXmlEncryptor();
				// Resolved once from the container, so every key read and write goes through this
				// single instance.
				a.XmlRepository = container.Resolve<FileXmlRepository>();
			});
	}
}
