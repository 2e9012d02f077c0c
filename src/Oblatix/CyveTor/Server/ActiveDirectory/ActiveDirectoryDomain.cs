namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// Represents an Active Directory domain.
/// </summary>
/// <param name="Name">NetBIOS domain name.</param>
public record ActiveDirectoryDomain(string Name);
