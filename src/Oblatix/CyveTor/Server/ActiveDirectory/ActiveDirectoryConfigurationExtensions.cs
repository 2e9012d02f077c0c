using System;
using System.Runtime.Versioning;
using Autofac;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
	public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
	{
		// Note: when not using Autofac, you can check dll availability with: [OperatingSystem.IsWindows()]
		if (OperatingSystem.IsWindows())
		{
			// Registered only on Windows; elsewhere no IActiveDirectoryApi is registered, so
			// anything that requires it cannot be resolved.
			builder.RegisterType<WindowsActiveDirectoryApi>()
				.As<IActiveDirectoryApi>()
				.SingleInstance();
		}

		return builder;
	}
}
