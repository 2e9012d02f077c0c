using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

[Route("ui-api/myTimelines")]
[Authorize]
public class MyTimelinesController : Controller
{
    private readonly MyTimelinesControllerService _myTimelinesControllerService;

    public MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService)
    {
        _myTimelinesControllerService = myTimelinesControllerService;
    }

    [HttpPost]
    [Route("merge")]
    public async Task Merge(string sourceTimelineKey, CancellationToken cancellationToken)
    {
        await _myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(sourceTimelineKey, cancellationToken);
    }
}
