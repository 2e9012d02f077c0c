/*
 * Finds the server user matching an incoming user source's type and key, and creates and saves one
 * when none exists, archiving it if active users already reach the licensed limit.
 * GetOrCreateUserAsync holds a lock keyed by type and key across lookup and save, so calls for the
 * same user run one at a time. GetOrCreateUsersAsync calls it in sequence. LockUserAsync stores an
 * encrypted lock secret on an existing user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken)
		{
			using var profileTask = Profiler.Task("UserService.GetOrCreateUserAsync");
			// The lock is released when the method returns, after the user has been saved.
			using var _ = await _getOrCreateUserLock.LockAsync(UserTypeAndKey.Format(userSource.UserType, userSource.UserKey), cancellationToken).ConfigureAwait(false);

			var query = UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey);
			var users = await _userDatabase.GetAsync(query, cancellationToken).ConfigureAwait(false);
			// SingleOrDefault throws if more than one stored user has this type and key.
			var user = users.SingleOrDefault();

			if (user == null)
			{
				// This is an exact type check: a CyveTorUser source is only looked up, never
				// created, while a subclass would get past it.
				if (userSource.GetType() == typeof(CyveTorUser))
				{
					throw new UserNotFoundException();
				}

				using var _2 = Profiler.Task("CreateUser");
				var details = await userSource.GetUserDetailsAsync(TimeSpan.FromSeconds(10), cancellationToken);
				user = ServerUser.CreateNew(userSource.UserType, userSource.UserKey, userSource.Username ?? "", details?.Name ?? "", details?.Email);
				// A user over the limit is still saved, but archived. Example: with a limit of 5
				// and 5 active users, 5 < 5 is false, so the new user is archived.
				user = (await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false)) 
					? user
					: user.Archive();
				user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
				return new GetOrCreateUserResult(user, false);
			}

			// A null source username counts as empty, so only a real change causes a save.
			if (user.Username != (userSource.Username ?? ""))
			{
				user = await _userDatabase.SaveAsync(user.Update(userSource.Username ?? "", user.Name, user.UserKey, null), cancellationToken).ConfigureAwait(false);
			}

			return new GetOrCreateUserResult(user, true);
		}
		
		public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken)
		{
			using var profilerTask = Profiler.Task("UserService.GetOrCreateUsersAsync");
		
			var users = new List<ServerUser>();
			foreach (var source in userSources)
			{
				var userResult = await GetOrCreateUserAsync(source, cancellationToken).ConfigureAwait(false);
				users.Add(userResult.ServerUser);
			}
		
			return users.ToArray();
		}
		
		private async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken)
		{
			var currentIdentity = _licenseReader.GetLicenseInfo();
			var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
			var activeUserCount = users.Length;
			var userCountLimit = currentIdentity?.License.UserLimit;
			// Archived users are not counted. With no license info or no user limit, the limit is
			// 1, so only the first active user fits.
			return activeUserCount < (userCountLimit ?? 1);
		}

		public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
		{
			using var profilerTask = Profiler.Task("UserService.LockUserAsync");

			// Any other source type makes this cast throw InvalidCastException.
			CyveTorUser cyveTorUser = (CyveTorUser)user;

			if (string.IsNullOrEmpty(cyveTorUser.LockSecret)) throw new ArgumentException("LockUser arguments are missing.");

			var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(cyveTorUser.UserType, cyveTorUser.UserKey), cancellationToken).ConfigureAwait(false);
			var serverUser = users.SingleOrDefault();

			if (serverUser == null)
			{
				// A null result means no stored user matched, and nothing is saved.
				return null;
			}

			var lockedUser = serverUser.Lock(TripleDesCipher.Encrypt(cyveTorUser.LockSecret));
			return await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
		}
	}
}
