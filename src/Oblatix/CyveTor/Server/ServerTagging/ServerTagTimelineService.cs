using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.ServerTagging;

/// <summary>
/// Each user's timeline of the tags set on the server: the user's timeline of the schema "ServerTag".
/// </summary>
public class ServerTagTimelineService
{
    public const string SchemaName = "ServerTag";

    private readonly ITimelineService _timelineService;

    public ServerTagTimelineService(ITimelineService timelineService)
    {
        _timelineService = timelineService;
    }

    public async Task<Timeline?> GetServerTagTimelineAsync(int? ownerId, CancellationToken cancellationToken)
    {
        var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
        return timelines.FirstOrDefault(a => a.OwnerId == ownerId && a.SchemaName == SchemaName);
    }
}
