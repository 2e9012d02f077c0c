/*
 * Removes every record tied to one user, then deletes the user record itself as the final step.
 * The first group of deletions runs inside a user context scope built for that user with no
 * authorization token, and the later steps run after that scope is disposed. When multitenancy is
 * enabled, leave types, tag combination lists and all assignments are deleted for the whole
 * tenant. When it is disabled, only this user's assignments are removed. Team membership, custom
 * work time, screenshots and settings are cleaned up in between.
 */
using Autofac;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.UserManagement;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Data.SqlClient;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllUserReferences(ServerUser user, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.RemoveAllUserReferences");

            {
                // The context pairs the user with AuthorizationToken.NotSet and a user settings
                // scope, and it stays active only until the using block closes.
                var userContext = new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId));
                using (_userContextScopeFactory.Create(userContext))
                {
                    await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);
                    await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);
                    await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);
                    await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

                    var allLeaves = await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
                    // Annual leaves are loaded for all users and filtered in memory by UserId.
                    // Each match is deleted separately with CancellationToken.None, so these
                    // deletes do not observe the caller's token.
                    var usersLeaves = allLeaves.Where(leave => leave.UserId == user.UserId).ToArray();
                    foreach (var leave in usersLeaves)
                        await _annualLeaveDatabase.DeleteAsync(leave.Id, CancellationToken.None).ConfigureAwait(false);

                    // These tenant-wide deletions take no user id and run only under multitenancy.
                    if (_multitenancySettings.Enabled)
                        await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    if (_multitenancySettings.Enabled)
                        await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                    if (_multitenancySettings.Enabled)
                    {
                        using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                        assignmentUpdater.DeleteAll();
                        await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // Only teams that list the user are saved again. For a team with members A and B,
            // removing A saves the team with just B.
            var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
            foreach (var team in teams)
            {
                if (team.Members.Any(member => member.UserId == user.UserId))
                    await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
            }

            await DeleteCustomWorkTimeAsync(user.UserId, cancellationToken).ConfigureAwait(false);

            await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

            // The updater is scoped to "User" and this user's id, so deleting every root key
            // clears only that scope. The email report cleanup also runs before the single commit.
            using (var appSettings = (await _globalAppSettings.GetUpdaterAsync(new[] { new SettingsScope("User", user.UserId.ToString()) }, null, cancellationToken).ConfigureAwait(false)))
            {
                foreach (var setting in appSettings.GetAllRootKeys())
                    appSettings.Delete(setting);

                appSettings.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);
                await appSettings.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Without multitenancy, DeleteRange removes only assignments whose UserId matches,
            // leaving other users' assignments in place.
            if (_multitenancySettings.Enabled == false)
            {
                using var assignmentDataBase = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                assignmentDataBase.DeleteRange(assignment => assignment.UserId == user.UserId);
                await assignmentDataBase.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            // The user record is deleted after all the references above have been removed.
            await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
        }
    }
}
