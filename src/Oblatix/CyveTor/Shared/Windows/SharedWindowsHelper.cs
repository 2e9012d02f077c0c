using System.Runtime.Versioning;
using System.Security.Principal;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Windows;

[SupportedOSPlatform("windows")]
public static class SharedWindowsHelper
{
    /// <summary>
    /// A well-known account (such as Local System) has no directory entry: its details are its
    /// user name.
    /// </summary>
    public static UserDetails? HandleWellKnownSid(string securityIdentifier, string username)
    {
        var sid = new SecurityIdentifier(securityIdentifier);
        return Enum.GetValues<WellKnownSidType>().Any(sid.IsWellKnown) ? new UserDetails(username) : null;
    }

    public static string GetMachineNetBiosDomain() => Environment.UserDomainName;
}
