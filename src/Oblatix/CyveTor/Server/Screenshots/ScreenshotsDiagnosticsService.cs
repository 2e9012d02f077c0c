using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Screenshots;

public class ScreenshotsDiagnosticsService
{
    private readonly GlobalAppSettings _globalAppSettings;

    public ScreenshotsDiagnosticsService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Deletes the user's folder in the screenshots folder (by default &lt;DataDir&gt;/Screenshots).
    /// </summary>
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        var settings = _globalAppSettings.GetSnapshot();
        var folder = Path.Combine(settings.Get<string>("screenshots.dir") ?? Path.Combine(settings.DataDir(), "Screenshots"), userId);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }

        return Task.CompletedTask;
    }
}
