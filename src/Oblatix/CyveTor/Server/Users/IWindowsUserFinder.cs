namespace Oblatix.CyveTor.Server.Users;

public interface IWindowsUserFinder
{
    WindowsUser? Find(string username);

    WindowsUser? FindBySecurityId(string securityIdentifier);

    IReadOnlyList<DirectoryUser> FindUsersWithSamAccountName(string samAccountName);
}

/// <summary>
/// A user account found in Active Directory.
/// </summary>
public record DirectoryUser(string? DistinguishedName, string? FullName);
