/*
 * Transfer shape for a screenshot document moved to a target, identified by user, environment,
 * screenshot time and sequence number. Create fills all four properties in one call, and both
 * string identifiers may be null.
 */
using System;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class ScreenshotDocumentsResource
    {
        public string? OpenIdConnectUserId { get; set; }
        public string? EnvironmentId { get; set; }
        public DateTimeOffset ScreenshotTime { get; set; }
        public long Sequence { get; set; }

        public static ScreenshotDocumentsResource Create(
            string? openIdConnectUserId,
            string? environmentId,
            DateTimeOffset screenshotTime,
            long sequence)
        {
            return new ScreenshotDocumentsResource
            {
                OpenIdConnectUserId = openIdConnectUserId,
                EnvironmentId = environmentId,
                ScreenshotTime = screenshotTime,
                Sequence = sequence
            };
        }
    }
}
