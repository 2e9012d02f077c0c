namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// What the signed-in user is authorized for. NotSet allows nothing.
/// </summary>
public class AuthorizationToken
{
    public static AuthorizationToken NotSet { get; } = new();
}
