/*
 * Typed reads and writes of fixed setting paths. Getters fall back to a default object, empty list
 * or false when the path is missing or null, so callers get no null except from DataDir. Setters
 * change only the updater's copy until it is committed.
 */
using Oblatix.CyveTor.Shared.Screenshots.Settings;

namespace Oblatix.CyveTor.Shared.AppSettings;

public static class GlobalAppSettingsSnapshotExtensions
{
    /// <summary>
    /// The full path of the data folder.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot settings) => settings.Get<string>("DataDir")!;

    /// <summary>
    /// A missing "multitenancy.enabled" reads as false.
    /// </summary>
    public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot settings) => settings.Get<bool>("multitenancy.enabled");

    public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot settings) => settings.Get<ClientSettings>("clientSettings") ?? new ClientSettings();

    /// <summary>
    /// Returns a new empty list when unset; adding to it changes nothing stored until it is passed
    /// to the setter and committed.
    /// </summary>
    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot settings) => settings.Get<List<CustomWorkTime>>("workTime.customWorkTime") ?? [];

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTime) => updater.Set("workTime.customWorkTime", customWorkTime);

    /// <summary>
    /// When unset, screenshots are off and every optional value is null.
    /// </summary>
    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot settings) => settings.Get<ScreenshotsSettings>("screenshots") ?? new(false, null, null, null, false);

    /// <summary>
    /// Replaces the whole "screenshots" object, dropping any value not carried by the record.
    /// </summary>
    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings screenshotsSettings) => updater.Set("screenshots", screenshotsSettings);

    /// <summary>
    /// Writes only the "enabled" member, so the other screenshot values already under "screenshots"
    /// stay as they are.
    /// </summary>
    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled) => updater.Set("screenshots.enabled", enabled);

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings) => updater.Set("clientSettings", clientSettings);
}
