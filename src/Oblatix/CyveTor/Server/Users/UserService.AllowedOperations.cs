/*
 * Keeps user data in line with the Windows domain directory and the SQL tables, and works out
 * which operations the current user may perform on each user. The display-name sync looks the
 * account up in the domain and writes through UpdateAsync only when the stored name changes.
 * GetAllowedOperationsAsync reads the settings snapshot, the license limit and the below-limit
 * check once, then builds a set of operations for each user. CheckAllowedOperationsAsync runs that
 * for one user and tests a single operation.
 */
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Data.SqlClient;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
	[SupportedOSPlatform("windows")]
	private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken)
	{
		// ContextType.Domain binds to the domain of the machine running the server.
		using var context = new PrincipalContext(ContextType.Domain);
		using var adUser = UserPrincipal.FindByIdentity(context, user.Username);
		if (adUser is null)
		{
			// A Windows user missing from the directory has its display name cleared; other user
			// types keep their stored name.
			if (user.UserType == "Windows" && user.DisplayName != null)
			{
				user.DisplayName = null;
				await UpdateAsync(user, cancellationToken).ConfigureAwait(false);
			}
		}
		else
		{
			// GivenName "Ann" and Surname "Lee" give "Ann Lee". If only DisplayName "Ann Lee
			// asmith" and SamAccountName "asmith" are set, the last 7 characters (the account name
			// plus the one before it) are cut, giving "Ann Lee". A display name equal to the
			// account name is kept whole.
			var formDisplayName = adUser switch
			{
				{ GivenName: not null, Surname: not null } => adUser.GivenName + " " + adUser.Surname,
				{ DisplayName: not null, SamAccountName: not null } => adUser.DisplayName.EndsWith(adUser.SamAccountName) && adUser.DisplayName.Length > adUser.SamAccountName.Length
					? adUser.DisplayName[..^(adUser.SamAccountName.Length + 1)]
					: adUser.DisplayName,
				_ => adUser.SamAccountName,
			};

			// Saves only on a real change, so unchanged users cause no database write.
			if (user.DisplayName != formDisplayName)
			{
				user.DisplayName = formDisplayName;
				await UpdateAsync(user, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	public IUserSource CreateUserSource(
		string username,
		string displayName = null,
		string password = null,
		string token = null,
		string cookieSecret = null,
		string lockSecret = null,
		string passwordResetSecret = null
	)
	{
		return new CyveTorUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
	}

	private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
	{
		await ExecuteSqlCommandAsync("delete from [dbo].[userDependentSettings] where [userId]=@userId", cancellationToken, new SqlParameter("userId", user.Id)).ConfigureAwait(false);
		await ExecuteSqlCommandAsync("delete from [dbo].[customWorkTimesLayouts] where [userId]=@userId", cancellationToken, new SqlParameter("userId", user.Id)).ConfigureAwait(false);
		// The dependent-settings and layout rows are deleted before the users row itself.
		await ExecuteSqlCommandAsync("delete from [dbo].[users] where [id]=@id", cancellationToken, new SqlParameter("id", user.Id)).ConfigureAwait(false);
	}

	private async Task DeleteCustomWorkTimeSettingsAsync(int userId, CancellationToken cancellationToken)
	{
		await ExecuteSqlCommandAsync("delete from [dbo].[customWorkTimesLayouts] where [userId]=@userId", cancellationToken, new SqlParameter("userId", userId)).ConfigureAwait(false);
	}

	public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
		IEnumerable<ServerUser> users,
		int currentUserId,
		CancellationToken cancellationToken = default
	)
	{
		var serverSettings = _globalAppSettings.GetSnapshot();
		// This is null when there is no license info or no user limit, and null unlocks most edit
		// operations below.
		var licensedUserCount = _licenseReader.GetLicenseInfo()?.License.UserLimit;
		var isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

		// ToDictionary throws if two users share an Id.
		var result = users.ToDictionary(
			u => u.Id,
			u =>
			{
				var userOperations = new HashSet<ServerUserOperation>();

				if (!u.Deleted)
					userOperations.Add(ServerUserOperation.ReadDetails);

				if (u.Id == currentUserId)
					userOperations.Add(ServerUserOperation.ChangeOwnPassword);

				if (u.UserType != "Windows")
				{
					if (!u.Deleted)
						userOperations.Add(ServerUserOperation.EditDetails);

					if (!u.Deleted)
						userOperations.Add(ServerUserOperation.EditDisplayName);

					// Users never get delete, restore, password or username operations on their
					// own account.
					if (u.Id != currentUserId)
					{
						// A deleted user can be restored only while the user count is below the
						// license limit. A live user gets DeleteOrRestore only when there is no
						// limit.
						if (u.Deleted && isUserCountBelowLicenseLimit)
							userOperations.Add(ServerUserOperation.DeleteOrRestore);

						if (u.Deleted)
							userOperations.Add(ServerUserOperation.Deactivate);

						// When a limit exists, only users whose LicensedUser is false get these
						// operations.
						if (licensedUserCount is null || u.LicensedUser == false)
						{
							userOperations.Add(ServerUserOperation.ChangePassword);

							if (!u.Deleted)
								userOperations.Add(ServerUserOperation.ChangeUserName);

							if (!u.Deleted)
								userOperations.Add(ServerUserOperation.UpgradeToWindowsUser);
						}

						if (licensedUserCount is null && !u.Deleted)
							userOperations.Add(ServerUserOperation.DeleteOrRestore);

						if (licensedUserCount is null || u.LicensedUser == false)
						{
							userOperations.Add(ServerUserOperation.ResetPassword);
							userOperations.Add(ServerUserOperation.ResetPasswordHard);
						}
					}
				}
				else
				{
					// A Windows user's only extra operation needs email settings, a live account
					// and a non-empty email.
					if (serverSettings.Get<object>("emailSettings") != null && !u.Deleted && !string.IsNullOrEmpty(u.Email))
						userOperations.Add(ServerUserOperation.CanResetPasswordHard);
				}

				return (IReadOnlySet<ServerUserOperation>)userOperations;
			}
		);

		return result;
	}

	public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
	{
		var operations = await GetAllowedOperationsAsync([user], currentUserId, cancellationToken).ConfigureAwait(false);
		// The user's own set answers the check, and a missing entry gives false.
		var result = operations.TryGetValue(user.Id, out var userOperations) && userOperations.Contains(serverUserOperation);
		return result;
	}
}
