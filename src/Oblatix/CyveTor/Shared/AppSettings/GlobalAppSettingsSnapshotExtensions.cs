namespace Oblatix.CyveTor.Shared.AppSettings;

public static class GlobalAppSettingsSnapshotExtensions
{
    /// <summary>
    /// The full path of the data folder.
    /// </summary>
    public static string DataDir(this IGlobalAppSettingsSnapshot settings) => settings.Get<string>("DataDir")!;
}
