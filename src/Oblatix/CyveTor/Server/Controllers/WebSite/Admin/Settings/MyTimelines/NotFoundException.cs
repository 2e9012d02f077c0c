namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class NotFoundException : Shared.NotFoundException
{
    public NotFoundException(string message) : base(message)
    {
    }
}
