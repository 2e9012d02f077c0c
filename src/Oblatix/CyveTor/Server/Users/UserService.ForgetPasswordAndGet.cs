/*
 * Records password-reset requests, looks up a single user by type and key, and works out which
 * operations are allowed on each user. Both lookups query the user database by type and key and
 * take the single match or null. The operations map builds one shared builder from the license
 * check and the configured authentication type, then applies it to every user.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task<ServerUser?> ForgetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.ForgetPasswordAsync");
        // A reset secret and a reset date are both required; if either is missing, the method
        // throws instead of returning null.
        if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) || cyveTorUser.PasswordResetDate == null)
        {
            throw new ArgumentException("ForgetPassword arguments are missing.");
        }

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
        var user = users.SingleOrDefault();

        // Unknown users and users with a lock secret get null, and nothing is saved.
        if (user == null || !string.IsNullOrEmpty(user.LockSecret))
        {
            return null;
        }
        // The reset secret is stored encrypted.
        var updatedUser = user.ForgetPassword(TripleDesCipher.Encrypt(cyveTorUser.PasswordResetSecret), cyveTorUser.PasswordResetDate.Value);

        return await _userDatabase.SaveAsync(updatedUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken)
    {
        using var _ = Profiler.Task("UserService.GetAsync");
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

        // SingleOrDefault throws if more than one user matches.
        return users.SingleOrDefault();
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllUsersOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken)
    {
        var hasLicenceToSeeAllUsers = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();

        var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, hasLicenceToSeeAllUsers));

        // The result is keyed by UserId, so duplicate ids in the input throw.
        return users.ToDictionary(user => user.UserId, usersOperationBuilder.GetAllowedOperationsToWithRelationAmount);
    }
}
