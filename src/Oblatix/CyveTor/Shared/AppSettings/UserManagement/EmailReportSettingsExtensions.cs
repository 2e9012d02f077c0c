using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Shared.AppSettings.UserManagement;

public static class EmailReportSettingsExtensions
{
    /// <summary>
    /// Removes the e-mail reports that the user receives, kept under "emailReports" by user id.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        if (updater.Get<object>($"emailReports.{userId}") is not null)
        {
            updater.Set($"emailReports.{userId}", null);
            logger.LogInformation("E-mail reports of user {UserId} removed at {Time}", userId, timeProvider.GetUtcNow());
        }
    }
}
