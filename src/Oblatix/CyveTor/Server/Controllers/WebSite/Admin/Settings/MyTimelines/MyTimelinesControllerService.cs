/*
 * Merges one of a user's timelines into that user's server tag timeline, then deletes the source.
 * The caller needs EditTimelines. The steps run in a fixed order: load the source, find its
 * owner's server tag timeline, refuse a self-merge, append the source's tags under a lock on the
 * target, then delete the source under a lock on itself. The two locks are taken one after the
 * other, never held together, and each waits up to 10 seconds. If the import throws, the delete
 * never runs, so the source timeline survives a failed merge.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using NotFoundException = Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines.NotFoundException;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesControllerService
{
    private readonly ITimelineService _timelineService;
    private readonly ServerTagTimelineService _serverTagTimelineService;
    private readonly TagImportService _tagImportService;
    private readonly TimelineLockService _timelineLockService;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    public MyTimelinesControllerService(
        ITimelineService timelineService,
        ServerTagTimelineService serverTagTimelineService,
        TagImportService tagImportService,
        TimelineLockService timelineLockService,
        IAuthorizationTokenAccessor authorizationTokenAccessor
    )
    {
        _timelineService = timelineService;
        _serverTagTimelineService = serverTagTimelineService;
        _tagImportService = tagImportService;
        _timelineLockService = timelineLockService;
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    public async Task MergeTimelineIntoServerTagTimelineAsync(string sourceTimelineKey, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditTimelines);

        // This lookup is not cancellable through the caller's token; the later steps are.
        var sourceTimeline = await _timelineService.GetTimelineAsync(sourceTimelineKey, CancellationToken.None).ConfigureAwait(false);
        if (sourceTimeline == null)
        {
            throw new NotFoundException($"Timeline {sourceTimelineKey} not found!");
        }

        // The server tag timeline is looked up by the source's owner, so the merge stays within
        // one user's timelines.
        var serverTagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(sourceTimeline.OwnerId, cancellationToken).ConfigureAwait(false);
        if (serverTagTimeline == null)
        {
            throw new OperationValidationException($"Server tag timeline for user {sourceTimeline.OwnerId} not found!");
        }

        // Without this check the import would append the timeline to itself and the delete would
        // then remove the merged result.
        if (serverTagTimeline.TimelineKey == sourceTimeline.TimelineKey)
        {
            throw new OperationValidationException("Cannot merge same timeline!");
        }

        // The target is locked only while tags are appended; TagMode.Append keeps its existing
        // tags.
        using (await _timelineLockService.LockTimelineForUpdateAsync(serverTagTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            await _tagImportService.ImportFromTimelineAsync(serverTagTimeline, sourceTimeline, TagMode.Append, cancellationToken).ConfigureAwait(false);
        }

        // The source is deleted only after the import finished, with a reason text recorded for
        // the deletion.
        using (await _timelineLockService.LockTimelineForUpdateAsync(sourceTimeline.TimelineKey, TimeSpan.FromSeconds(10), cancellationToken).ConfigureAwait(false))
        {
            await _timelineService.DeleteTimelineAsync(sourceTimeline.TimelineKey, "Merged into server tag timeline", null, cancellationToken).ConfigureAwait(false);
        }
    }
}
