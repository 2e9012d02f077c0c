using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Who code runs for: a user, what the user is authorized for, and the user's settings scope.
/// </summary>
public class UserContext
{
    public UserContext(ServerUser user, AuthorizationToken token, SettingsScope settingsScope)
    {
        User = user;
        Token = token;
        SettingsScope = settingsScope;
    }

    public ServerUser User { get; }

    public AuthorizationToken Token { get; }

    public SettingsScope SettingsScope { get; }
}

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Code runs for the context until the scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);
}

public class UserContextScopeFactory : IUserContextScopeFactory
{
    private static readonly AsyncLocal<UserContext?> CurrentContext = new();

    public static UserContext? Current => CurrentContext.Value;

    public IDisposable Create(UserContext userContext)
    {
        var previous = CurrentContext.Value;
        CurrentContext.Value = userContext;
        return new Scope(() => CurrentContext.Value = previous);
    }

    private sealed class Scope(Action end) : IDisposable
    {
        public void Dispose() => end();
    }
}
