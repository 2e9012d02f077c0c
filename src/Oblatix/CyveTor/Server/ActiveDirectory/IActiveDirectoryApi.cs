using System.Runtime.Versioning;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// Access to Active Directory.
/// </summary>
public interface IActiveDirectoryApi
{
}

[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
}
