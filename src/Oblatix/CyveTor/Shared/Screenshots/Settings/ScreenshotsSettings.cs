namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// Where screenshots are kept (null: the default folder) and for how many days (null: for good).
/// </summary>
public record ScreenshotsSettings(bool Enabled, string? Dir, string? DirUser, int? KeepDays, bool IsConfigured);
