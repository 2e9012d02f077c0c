using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The users in the document store, one document each, by user id.
/// </summary>
public class UserDatabase : IUserDatabase
{
    private const string Collection = "users";
    private readonly DocumentDatabase _documentDatabase;
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    public UserDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var users = await _documentDatabase.GetAllAsync<ServerUser>(Collection, cancellationToken).ConfigureAwait(false);
        return users.Where(query.Matches).OrderBy(a => a.UserId).ToArray();
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        await _saveLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (user.UserId == 0)
            {
                // The last id handed out is kept, so the id of a removed user is never given again.
                var users = await _documentDatabase.GetAllAsync<ServerUser>(Collection, cancellationToken).ConfigureAwait(false);
                var lastId = await _documentDatabase.GetAsync<int?>("sequences", Collection, cancellationToken).ConfigureAwait(false) ?? 0;
                user = user with { UserId = Math.Max(lastId, users.Select(a => a.UserId).DefaultIfEmpty().Max()) + 1 };
                await _documentDatabase.SaveAsync("sequences", Collection, user.UserId, cancellationToken).ConfigureAwait(false);
            }

            await _documentDatabase.SaveAsync(Collection, user.UserId.ToString(), user, cancellationToken).ConfigureAwait(false);
            return user;
        }
        finally
        {
            _saveLock.Release();
        }
    }

    public Task DeleteAsync(int userId, CancellationToken cancellationToken) => _documentDatabase.DeleteAsync(Collection, userId.ToString(), cancellationToken);

    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, int[] userIds) => GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

    public async Task<IEnumerable<int?>> GetAllReferencedUserIdsAsync(CancellationToken cancellationToken)
    {
        var users = await GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
        return users.Select(a => (int?)a.UserId);
    }

    public Task RenameAsync(int userId, string newName, CancellationToken cancellationToken) =>
        ChangeAsync(userId, a => a with { DisplayName = newName }, cancellationToken);

    public Task SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken) =>
        ChangeAsync(userId, a => a.SetPrimaryTeamId(primaryTeamId), cancellationToken);

    private async Task ChangeAsync(int userId, Func<ServerUser, ServerUser> change, CancellationToken cancellationToken)
    {
        foreach (var user in await GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false))
        {
            await SaveAsync(change(user), cancellationToken).ConfigureAwait(false);
        }
    }
}
