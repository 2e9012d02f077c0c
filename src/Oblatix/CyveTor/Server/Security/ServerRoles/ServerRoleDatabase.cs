using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The server roles, kept in the settings with the names of their users.
/// </summary>
public class ServerRoleDatabase
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;

    public ServerRoleDatabase(GlobalAppSettings globalAppSettings, IUserDatabase userDatabase)
    {
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
    }

    public async Task RemoveUserFromAllServerRolesAsync(int userId, CancellationToken cancellationToken)
    {
        var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId) with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false)).SingleOrDefault();
        using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        var roles = updater.Get<RoleModel[]>("serverRoles") ?? [];
        if (user != null && roles.Any(a => a.Users?.Contains(user.Username, StringComparer.OrdinalIgnoreCase) == true))
        {
            foreach (var role in roles)
            {
                role.Users = role.Users?.Where(a => !a.Equals(user.Username, StringComparison.OrdinalIgnoreCase)).ToArray();
            }

            updater.Set("serverRoles", roles);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
