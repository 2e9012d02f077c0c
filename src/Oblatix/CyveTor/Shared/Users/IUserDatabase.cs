namespace Oblatix.CyveTor.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    /// <summary>
    /// Stores the user; a new user (id 0) gets the next id, never one a removed user had.
    /// </summary>
    Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, int[] userIds);

    /// <summary>
    /// The ids of the users that are not deleted; it yields no null.
    /// </summary>
    Task<IEnumerable<int?>> GetAllReferencedUserIdsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Sets the display name.
    /// </summary>
    Task RenameAsync(int userId, string newName, CancellationToken cancellationToken);

    Task SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken);
}
