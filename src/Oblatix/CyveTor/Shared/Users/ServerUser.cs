using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server. Each transition returns a new user, which <see cref="IUserDatabase.SaveAsync"/> stores.
/// </summary>
public record ServerUser
{
    public int UserId { get; init; }

    /// <summary>
    /// The user id under its older name.
    /// </summary>
    [JsonIgnore]
    public int Id => UserId;

    public string UserType { get; init; } = "";

    public string UserKey { get; init; } = "";

    public string Username { get; init; } = "";

    public string? DisplayName { get; set; }

    /// <summary>
    /// The display name under its other names.
    /// </summary>
    [JsonIgnore]
    public string? Name => DisplayName;

    [JsonIgnore]
    public string? EffectiveName => DisplayName;

    public string? Email { get; init; }

    public string? Password { get; init; }

    public string? Token { get; init; }

    public string? CookieSecret { get; init; }

    public string? LockSecret { get; init; }

    public string? PasswordResetSecret { get; init; }

    public DateTime? PasswordResetDate { get; init; }

    public string? MailError { get; init; }

    public int? OrganizationId { get; init; }

    public int? PrimaryTeamId { get; init; }

    public bool Deleted { get; init; }

    /// <summary>
    /// An archived user is kept but not licensed: it does not count against the licence.
    /// </summary>
    public bool Archived { get; init; }

    [JsonIgnore]
    public bool? LicensedUser => !Archived;

    /// <summary>
    /// The Windows account of a Windows user, whose user name is DOMAIN\name.
    /// </summary>
    [JsonIgnore]
    public ServerUserWindowsAccount? WindowsUser => UserType == "Windows" && Username.Contains('\\') ? new(Username[..Username.IndexOf('\\')]) : null;

    public static ServerUser CreateNew(string userType, string userKey, string username, string? displayName, string? email,
        string? password = null, string? token = null, string? cookieSecret = null, string? lockSecret = null, int? organizationId = null, int? primaryTeamId = null)
    {
        return new ServerUser
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email,
            Password = password, Token = token, CookieSecret = cookieSecret, LockSecret = lockSecret, OrganizationId = organizationId, PrimaryTeamId = primaryTeamId,
        };
    }

    /// <summary>
    /// A null e-mail keeps the current one.
    /// </summary>
    public ServerUser Update(string username, string? displayName, string userKey, string? email = null) =>
        this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email ?? Email };

    public ServerUser ResetPassword(string passwordHash, string token, string cookieSecret) =>
        this with { Password = passwordHash, Token = token, CookieSecret = cookieSecret, PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser ResetPasswordHard(string passwordHash, string token, string cookieSecret) => ResetPassword(passwordHash, token, cookieSecret);

    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
        this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string passwordHash, string token, string cookieSecret) =>
        this with { Password = passwordHash, Token = token, CookieSecret = cookieSecret, LockSecret = null };

    public ServerUser SetMailError(string mailError) => this with { MailError = mailError };

    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };

    public ServerUser Archive() => this with { Archived = true };

    /// <summary>
    /// A deactivated user is back from deletion, but not licensed.
    /// </summary>
    public ServerUser Deactivate() => this with { Deleted = false, Archived = true };

    public ServerUser Delete() => this with { Deleted = true };
}

public record ServerUserWindowsAccount(string Domain);
