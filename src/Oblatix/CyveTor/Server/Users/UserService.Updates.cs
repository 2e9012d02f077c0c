/*
 * Updates stored user records. Each method loads the user from _userDatabase, checks it, applies
 * the change through a method on the user record, and saves the result. Every call is timed by a
 * Profiler task that is disposed when the method returns. Unlocking compares the supplied lock
 * secret with the decrypted stored one. Only then does it store a new password hash and encrypted
 * token and cookie secret.
 */
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Mail;
using System.Security.Principal;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Shared.Profiling;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
    {
        using var task = Profiler.Task($"{nameof(UserService)}.{nameof(SetMailErrorAsync)}", null);

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds([userId]), cancellationToken).ConfigureAwait(false);
        // SingleOrDefault throws if the query matches more than one user.
        var user = users.SingleOrDefault();
        if (user == null)
            throw new ArgumentException($"User with id {userId} could not be found.");
        // Mail errors are recorded only for CyveTor users with a non-empty lock secret. A missing
        // user or any other case throws instead of returning.
        if (user.UserType != "CyveTor")
            throw new InvalidOperationException("Invalid user type");
        if (string.IsNullOrEmpty(user.LockSecret))
            throw new InvalidOperationException("Invalid user active status.");

        user = user.SetMailError(mailError);
        await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken)
    {
        using var task = Profiler.Task($"{nameof(UserService)}.{nameof(SetPrimaryTeamAsync)}", null);

        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false);
        var user = users.SingleOrDefault();
        // A missing user gives null here, while SetMailErrorAsync throws in the same case.
        if (user == null) return null;

        user = user.SetPrimaryTeamId(primaryTeamId);
        return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task UpdateNamesFromActiveDirectory(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        using var task = Profiler.Task($"{nameof(UserService)}.{nameof(UpdateNamesFromActiveDirectory)}", null);

        // Users are updated one at a time. An exception stops the loop, so later users keep their
        // old details.
        foreach (ServerUser user in users)
            await UpdateUserDetailsFromActiveDirectoryAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken)
    {
        using var task = Profiler.Task($"{nameof(UserService)}.{nameof(UnlockUserAsync)}", null);

        // The cast throws if the source is not a CyveTorUser. Any empty field is rejected before
        // the database is read.
        var cyveTorUser = (CyveTorUser)user;
        if (string.IsNullOrEmpty(cyveTorUser.LockSecret) || string.IsNullOrEmpty(cyveTorUser.Password) ||
            string.IsNullOrEmpty(cyveTorUser.Token) || string.IsNullOrEmpty(cyveTorUser.CookieSecret))
            throw new ArgumentException("UnlockUser arguments are missing.");

        // The lookup passes CancellationToken.None, so only the final save can be cancelled.
        var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), CancellationToken.None).ConfigureAwait(false);
        var dbUser = users.SingleOrDefault();
        // No user, no stored secret and a wrong secret all return the same null, so callers cannot
        // tell them apart.
        if (dbUser == null ||
            dbUser.LockSecret == null ||
            !LockSecretMatches(TripleDesCipher.Decrypt(dbUser.LockSecret), cyveTorUser.LockSecret))
            return null;

        var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
        var token = TripleDesCipher.Encrypt(cyveTorUser.Token);
        var cookieSecret = TripleDesCipher.Encrypt(cyveTorUser.CookieSecret);
        var result = dbUser.Unlock(passwordHash, token, cookieSecret);
        return await _userDatabase.SaveAsync(result, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Two nulls match and one null does not. Otherwise FixedTimeEquals compares the UTF-8 bytes,
    /// so the time taken does not depend on where they first differ.
    /// </summary>
    private static bool LockSecretMatches(string? stored, string? supplied)
    {
        if (stored == null || supplied == null)
            return stored == supplied;
        return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(stored), Encoding.UTF8.GetBytes(supplied));
    }
}
