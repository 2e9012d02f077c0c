namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Where a user comes from: its type and its key there.
/// </summary>
public interface IUserSource
{
    string UserType { get; }

    string UserKey { get; }

    string? Username { get; }

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}

public record UserDetails(string? Name, string? Email = null);
