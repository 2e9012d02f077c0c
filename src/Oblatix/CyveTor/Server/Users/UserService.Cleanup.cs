/*
 * Runs two cleanup passes over the user database, each loading users, filtering them in memory,
 * then handling matches one at a time. One removes every reference held by users marked as
 * deleted; the other clears password resets older than one day. Each pass runs inside a profiler
 * scope that closes when the method returns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(RemoveAllDeletedUserReferences)}");
            
            // The query is a copy of All with IncludeMarkedAsDeleted set, so deleted users can be
            // returned; the Deleted filter below keeps only those.
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with {IncludeMarkedAsDeleted = true}, cancellationToken).ConfigureAwait(false);
            var deletedUsers = users.Where(a => a.Deleted);
            
            foreach (var user in deletedUsers)
            {
                // Each removal is awaited before the next starts, so users are processed in
                // sequence.
                await RemoveAllUserReferences(user, cancellationToken).ConfigureAwait(false);
            }
        }
        
        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(RemoveAllExpiredPasswordResetsAsync)}");
            
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
            var usersWithPasswordResets = users.Where(a => a.PasswordResetSecret != null && a.PasswordResetDate != null && IsExpired(a));

            foreach (var user in usersWithPasswordResets)
            {
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
            }
            
            static bool IsExpired(ServerUser user)
            {
                // The null check on PasswordResetDate runs before IsExpired because &&
                // short-circuits, which backs the ! here. Only a gap strictly over one day counts:
                // a reset made 25 hours ago (about 1.04 days) is cleared, while one made exactly
                // 24 hours ago is kept.
                return Clock.System.DateTimeNow().Subtract(user.PasswordResetDate!.Value).TotalDays > 1;
            }
        }
    }
}
