namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A user's own work time layout.
/// </summary>
public record CustomWorkTime(int UserId, string? Layout = null);
