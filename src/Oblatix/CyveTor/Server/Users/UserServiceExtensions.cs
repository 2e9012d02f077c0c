/*
 * Single-user form of the batch GetAllowedOperationsAsync: it wraps the user in a one-element
 * array and returns that entry's operation set. Single throws unless the batch result has exactly
 * one entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public static class UserServiceExtensions
    {
        public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(
            this IUserService userService,
            ServerUser user,
            int currentUserId,
            CancellationToken cancellationToken = default)
        {
            var operationsByUserId = await userService.GetAllowedOperationsAsync([user], currentUserId, cancellationToken).ConfigureAwait(false);
            return operationsByUserId.Single().Value;
        }
    }
}
