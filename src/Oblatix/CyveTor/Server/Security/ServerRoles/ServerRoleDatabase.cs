using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The server roles, kept in the settings with the names of their users.
/// </summary>
public class ServerRoleDatabase
{
    private const string RolesPath = "serverRoles";
    private const StringComparison NameComparison = StringComparison.OrdinalIgnoreCase;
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
        var roles = GetRoles(updater);
        if (user != null && roles.Any(a => IsMember(a, user.Username)))
        {
            foreach (var role in roles)
            {
                role.Users = role.Users?.Where(a => !a.Equals(user.Username, NameComparison)).ToArray();
            }

            updater.Set(RolesPath, roles);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public static RoleModel[] GetRoles(IGlobalAppSettingsSnapshot settings) => settings.Get<RoleModel[]>(RolesPath) ?? [];

    /// <summary>
    /// User names are compared without regard to case.
    /// </summary>
    public static bool IsMember(RoleModel role, string username) => role.Users?.Any(a => a.Equals(username, NameComparison)) == true;
}
