namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A settings scope other than the global one, such as a user's.
/// </summary>
public record SettingsScope(string Type, string Id)
{
    public override string ToString() => $"{Type}-{Id}";
}

public static class SettingsScopes
{
    public static SettingsScope User(int userId) => new("User", userId.ToString());
}
