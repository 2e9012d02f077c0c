namespace Oblatix.CyveTor.Server.Authentication.CyveTor;

/// <summary>
/// The CyveTor sign-in; its name is the log category of the data protection key storage.
/// </summary>
public class CyveTorAuthenticationModule
{
}
