namespace Oblatix.CyveTor.Server.Security;

public enum Operation
{
    ViewUsers,
    EditTimelines,
    EditSettings,
    EditScreenshotsSettings,
    CreateSetup,
}
