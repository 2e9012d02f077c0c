/*
 * Handles user account changes by loading or building a ServerUser, getting an updated instance
 * from its methods, and persisting it through _userDatabase.SaveAsync. Lookups that find no match
 * either throw or return null, depending on the operation. The license-limit check shapes two
 * paths: it is passed into the allowed-operations builders, and it decides whether a newly created
 * user is saved archived.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task ChangeUserEmailAsync(int userId, string? email, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.ChangeUserEmailAsync"))
        {
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
            // SingleOrDefault gives null when nothing matches and throws if more than one user
            // matches the id.
            var user = users.SingleOrDefault();

            if (user == null)
            {
                throw new NotFoundException($"User with id {userId} could not be found.");
            }

            // Update returns a new instance, so the result is reassigned. CyveTor users get the
            // email as both first and third argument, while Windows users keep their name fields
            // and get the email as an extra argument.
            user = user.UserType switch
            {
                "CyveTor" => user.Update(email, user.Name, email),
                "Windows" => user.Update(user.Username, user.DisplayName, user.UserKey, email),
                _ => throw new UserNotFoundException(),
            };

            // Users without a password skip the hash reset and keep their stored values.
            if (user.Password != null)
            {
                // Also updating password-hashes in case we used an emailaddress as username.
                user = user.ResetPasswordHard(user.Password, TripleDesCipher.Encrypt(_tokenGenerator.Generate()!), TripleDesCipher.Encrypt(_tokenGenerator.Generate()!));
            }

            // The save uses CancellationToken.None, so the caller's token cannot cancel it once
            // the lookup has succeeded.
            await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
            _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
        }
    }

    public async Task<bool> CheckAllowedOperationsAsync(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken)
    {
        // The license check is awaited on every call, so each permission check costs a user count.
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
        var isBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isBelowLicenseLimit));
        return usersOperationBuilder.GetAllowedOperations(user).Contains(serverUserOperation);
    }

    public async Task<ServerUser?> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        // The match is by user type and key rather than id, and users marked as deleted are
        // included.
        var user = (await _userDatabase.GetAsync((UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }).WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false))
            .SingleOrDefault();
        if (user == null) return null;
        user = user.Deactivate();
        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken)
    {
        using (Profiler.Task("UserService.CreateUserAsync"))
        {
            // The cast throws InvalidCastException for any IUserSource that is not a CyveTorUser.
            var user = (CyveTorUser)cyveTorUser;
            if (string.IsNullOrEmpty(user.LockSecret)
                || string.IsNullOrEmpty(user.Username)
                || !user.ValidateEmail())
            {
                throw new ArgumentException("CreateUser arguments are invalid or missing.");
            }
            var lockSecret = TripleDesCipher.Encrypt(user.LockSecret);

            var serverUser = ServerUser.CreateNew(
                    "CyveTor",
                    user.UserKey,
                    user.Username,
                    user.DisplayName,
                    null, null, null, null,
                    lockSecret,
                    1,
                    null);

            if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
            {
                // When the license check fails, creation still succeeds, but the user is stored
                // archived.
                serverUser = serverUser.Archive();
            }

            return await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
        }
    }
}
