/*
 * Refreshes a stored user's username, display name and email from the Windows directory. This
 * happens only when Windows authentication is configured and the user's key resolves to a Windows
 * account. Details are fetched with a 30-second timeout, and the user is saved only if something
 * differs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task UpdateNameFromActiveDirectory(ServerUser user, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.UpdateNameFromActiveDirectory");

            var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
                ? _windowsUserFinder.FindBySecurityId(user.UserKey)
                : null;

            if (windowsUser is null)
            {
                return;
            }

            var userDetails = await windowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
            // Saves only when the directory gives a non-null name or email that differs from the
            // stored one, or the account username differs; null directory values never overwrite
            // stored ones.
            if (!(userDetails?.Name != null && user.DisplayName != userDetails.Name) &&
                user.Username == windowsUser.Username &&
                !(userDetails?.Email != null && user.Email != userDetails.Email))
            {
                return;
            }

            await _userDatabase.SaveAsync(
                    user.Update(
                        username: windowsUser.Username,
                        displayName: userDetails?.Name ?? user.DisplayName,
                        userKey: user.UserKey,
                        email: userDetails?.Email ?? user.Email),
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
