/*
 * Works out which users the current user may see, optionally narrowed to given ids. With
 * multitenancy enabled, only the current user can be returned. Otherwise users are loaded from the
 * database. They are all returned if the token grants ViewUsers. If not, they are filtered to the
 * current user plus the other team members that the team checker authorizes for ViewUsers.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users.Filtering
{
    public class VisibleUsersChecker
    {
        private readonly IUserAccessor _userAccessor;
        private readonly IUserDatabase _userDatabase;
        private readonly IMultitenancySettings _multitenancySettings;
        private readonly TeamMembersChecker _teamMembersChecker;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        public VisibleUsersChecker(
            IAuthorizationTokenAccessor authorizationTokenAccessor,
            IUserAccessor userAccessor,
            IUserDatabase userDatabase,
            IMultitenancySettings multitenancySettings,
            TeamMembersChecker teamMembersChecker)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _userAccessor = userAccessor;
            _userDatabase = userDatabase;
            _multitenancySettings = multitenancySettings;
            _teamMembersChecker = teamMembersChecker;
        }

        public async Task<ServerUser[]> GetAllUsersVisibleToCurrentUserAsync(CancellationToken cancellationToken = default)
        {
            var users = await GetUsersVisibleToCurrentUserAsync(null, cancellationToken).ConfigureAwait(false);
            return users;
        }

        public async Task<ServerUser[]> GetUsersVisibleToCurrentUserAsync(int[]? userIdsToCheck, CancellationToken cancellationToken = default)
        {
            // An empty id list returns an empty array, while null means all users; the
            // null-conditional check makes null skip this branch.
            if (userIdsToCheck?.Length == 0)
            {
                return [];
            }

            if (_multitenancySettings.Enabled)
            {
                // For example, ids [5, 9] with current user 9 returns the current user, while [5]
                // returns an empty array.
                return userIdsToCheck is null || userIdsToCheck.Contains(_userAccessor.User.UserId) ? [_userAccessor.User] : [];
            }

            // Asking only about oneself needs no database call or permission check, since the
            // filtered path below also always keeps the current user.
            if (userIdsToCheck?.Length == 1 && userIdsToCheck[0] == _userAccessor.User.UserId)
            {
                return [_userAccessor.User];
            }

            var users = userIdsToCheck is null 
                ? await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)
                : await _userDatabase.GetUsersAsync(cancellationToken, userIdsToCheck).ConfigureAwait(false);

            var isAuthorized = _authorizationTokenAccessor.Token.IsAuthorized(Operation.ViewUsers);
            if (isAuthorized)
            {
                return users;
            }

            var teamMembersCurrentUserIsAuthorizedTo = await _teamMembersChecker.GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation.ViewUsers, cancellationToken).ConfigureAwait(false);
            // The current user's own id is appended so they stay visible without team membership.
            // For example, team members 3 and 4, current user 7 and loaded users 3, 5 and 7 yields
            // 3 and 7.
            var returnUserIds = teamMembersCurrentUserIsAuthorizedTo.Select(a => a.UserId).Append(_userAccessor.User.UserId).ToHashSet();
            return users.Where(a => returnUserIds.Contains(a.UserId)).ToArray();
        }
    }
}
