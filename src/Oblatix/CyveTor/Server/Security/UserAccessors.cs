using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public interface IUserAccessor
{
    /// <summary>
    /// The user of the user-context scope, else the user signed in to the request.
    /// </summary>
    ServerUser User { get; }
}

public interface IAuthorizationTokenAccessor
{
    AuthorizationToken Token { get; }
}

public class UserAccessor : IUserAccessor, IAuthorizationTokenAccessor
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly GlobalAppSettings _globalAppSettings;

    public UserAccessor(IHttpContextAccessor httpContextAccessor, GlobalAppSettings globalAppSettings)
    {
        _httpContextAccessor = httpContextAccessor;
        _globalAppSettings = globalAppSettings;
    }

    public ServerUser User => UserContextScopeFactory.Current?.User
        ?? _httpContextAccessor.HttpContext?.Items[typeof(ServerUser)] as ServerUser
        ?? throw new InvalidOperationException("No user is signed in.");

    /// <summary>
    /// A user in the server role "Administrators" is authorized for every operation, other users for none.
    /// </summary>
    public AuthorizationToken Token
    {
        get
        {
            if (UserContextScopeFactory.Current is { } context)
            {
                return context.Token;
            }

            if (_httpContextAccessor.HttpContext?.Items[typeof(ServerUser)] is not ServerUser user)
            {
                return AuthorizationToken.NotSet;
            }

            return ServerRoleDatabase.GetRoles(_globalAppSettings.GetSnapshot()).Any(a => a.Name == "Administrators" && ServerRoleDatabase.IsMember(a, user.Username))
                ? new AuthorizationToken(Enum.GetValues<Operation>())
                : AuthorizationToken.NotSet;
        }
    }
}
