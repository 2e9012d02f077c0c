using System.Net.Mail;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user that signs in to this server with an e-mail address as user name; the key is that name
/// in lower case.
/// </summary>
public class CyveTorUser : IUserSource
{
    public CyveTorUser(string username, string? displayName = null, string? password = null, string? token = null,
        string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null)
    {
        Username = username;
        DisplayName = displayName;
        Password = password;
        Token = token;
        CookieSecret = cookieSecret;
        LockSecret = lockSecret;
        PasswordResetSecret = passwordResetSecret;
    }

    public string UserType => "CyveTor";

    public string UserKey => Username.ToLowerInvariant();

    public string Username { get; }

    public string? DisplayName { get; }

    public string? Password { get; }

    public string? Token { get; }

    public string? CookieSecret { get; }

    public string? LockSecret { get; }

    public string? PasswordResetSecret { get; }

    public DateTime? PasswordResetDate { get; init; }

    public bool ValidateEmail() => MailAddress.TryCreate(Username, out var address) && address.Address == Username;

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult<UserDetails?>(new UserDetails(DisplayName));
}
