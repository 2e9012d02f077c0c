/*
 * Response carrying a screenshot's location, which may be null.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class ScreenshotLocationResponse
    {
        public string? Location { get; set; }
    }
}
