namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Which users <see cref="IUserDatabase.GetAsync"/> gives. All users includes archived ones but
/// not those marked as deleted.
/// </summary>
public record UserDatabaseQuery
{
    public static UserDatabaseQuery All { get; } = new();

    public bool IncludeArchived { get; init; } = true;

    public bool IncludeMarkedAsDeleted { get; init; }

    public string? UserType { get; init; }

    public string? UserKey { get; init; }

    public int[]? UserIds { get; init; }

    public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserType = userType, UserKey = userKey };

    public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

    public UserDatabaseQuery WithUserId(int userId) => WithUserIds(userId);

    public bool Matches(ServerUser user) =>
        (IncludeArchived || !user.Archived)
        && (IncludeMarkedAsDeleted || !user.Deleted)
        && (UserType is null || user.UserType == UserType)
        && (UserKey is null || string.Equals(user.UserKey, UserKey, StringComparison.OrdinalIgnoreCase))
        && (UserIds is null || UserIds.Contains(user.UserId));
}
