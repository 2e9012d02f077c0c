/*
 * Renames users whose usernames collide ignoring case, and resets a user's password, token and
 * cookie secret. RenameDuplicateUsernames loads every user, keeps one per colliding name and saves
 * the rest under suffixed names. Both reset methods look up one user by type and key, hash the new
 * password, encrypt the token and cookie secret with TripleDesCipher, and save the result. Only
 * ResetPasswordAsync requires the caller's reset secret to match the stored one, which it checks
 * through SecretsMatch.
 */
using System.Collections.Concurrent;
using System.DirectoryServices.AccountManagement;
using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	public async Task RenameDuplicateUsernames(CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(RenameDuplicateUsernames)}", null);

		// Grouping ignores case, so "Ann" and "ANN" collide. Null users are dropped, and only
		// names held by two or more users are handled.
		foreach (var (username, users) in (await _userDatabase.GetAllUsersAsync(cancellationToken)
			.ConfigureAwait(false))
			.Where(u => u != null)
			.GroupBy(u => u.Username, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(grouping => grouping.Key, grouping => grouping.ToArray())
			.Where(pair => pair.Value.Length > 1))
		{
			// Under Windows authentication, the user whose username equals the directory account's
			// UserPrincipalName is kept. If no account is found or none matches, the first user in
			// the group is kept.
			var windowsUser = _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows"
				? _windowsUserFinder.Find(username)
				: null;

			var activeUser = windowsUser != null
				? users.FirstOrDefault(u => u.Username.Equals(windowsUser.UserPrincipalName, StringComparison.OrdinalIgnoreCase)) ?? users[0]
				: users[0];

			var duplicates = users.Where(u => u != activeUser);

			var num = 0;
			foreach (var duplicate in duplicates)
			{
				// The first duplicate gets "_old" and later ones get "_old1", "_old2". For
				// example, "ann" and "ANN" beside a kept "Ann" become "ann_old" and "ANN_old1".
				var newUsername = duplicate.Username + "_old" + (num == 0 ? "" : num.ToString());

				await _userDatabase.SaveAsync(duplicate.Update(newUsername, duplicate.DisplayName, duplicate.UserKey, null), cancellationToken)
					.ConfigureAwait(false);

				ApplicationLog.WriteInfo($"User with id {duplicate.UserId} renamed from {duplicate.Username} to {newUsername}.");

				num++;
			}
		}
	}

	public async Task<ServerUser?> ResetPasswordAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(ResetPasswordAsync)}", null);

		if (string.IsNullOrEmpty(cyveTorUser.PasswordResetSecret) ||
		    string.IsNullOrEmpty(cyveTorUser.Password) ||
		    string.IsNullOrEmpty(cyveTorUser.Token) ||
		    string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			throw new ArgumentException("ResetPassword arguments are missing.");
		}

		// SingleOrDefault throws if more than one user matches and yields null when none does.
		var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken)
			.ConfigureAwait(false)).SingleOrDefault();

		// A user with no stored reset secret cannot be reset here, and null tells the caller the
		// reset was refused.
		if (user is not { PasswordResetSecret: not null })
			return null;

		if (!SecretsMatch(TripleDesCipher.Decrypt(user.PasswordResetSecret), cyveTorUser.PasswordResetSecret))
			return null;

		var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
		var tokenHash = TripleDesCipher.Encrypt(cyveTorUser.Token);
		var cookieHash = TripleDesCipher.Encrypt(cyveTorUser.CookieSecret);

		var updatedUser = user.ResetPassword(passwordHash, tokenHash, cookieHash);

		return await _userDatabase.SaveAsync(updatedUser, cancellationToken)
			.ConfigureAwait(false);
	}

	/// <summary>
	/// Unlike ResetPasswordAsync, no reset secret is required or checked; the user only has to
	/// exist.
	/// </summary>
	public async Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken)
	{
		using var _ = Profiler.Task($"{nameof(UserService)}.{nameof(ResetPasswordHardAsync)}", null);

		if (string.IsNullOrEmpty(cyveTorUser.Password) ||
		    string.IsNullOrEmpty(cyveTorUser.Token) ||
		    string.IsNullOrEmpty(cyveTorUser.CookieSecret))
		{
			throw new ArgumentException("ResetPasswordHard arguments are missing.");
		}

		var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken)
			.ConfigureAwait(false)).SingleOrDefault();

		if (user == null)
			return null;

		var passwordHash = _passwordHasher.HashPassword(cyveTorUser.Password);
		var tokenHash = TripleDesCipher.Encrypt(cyveTorUser.Token);
		var cookieHash = TripleDesCipher.Encrypt(cyveTorUser.CookieSecret);

		var updatedUser = user.ResetPasswordHard(passwordHash, tokenHash, cookieHash);

		return await _userDatabase.SaveAsync(updatedUser, cancellationToken)
			.ConfigureAwait(false);
	}

	private static bool SecretsMatch(string? expected, string actual)
	{
		if (expected == null)
			return false;

		// A null decrypted secret never matches. FixedTimeEquals compares the UTF-8 bytes without
		// stopping at the first difference, and unequal lengths give false.
		return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(actual));
	}
}
