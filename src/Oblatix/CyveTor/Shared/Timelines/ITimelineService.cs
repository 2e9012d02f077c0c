using Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;

namespace Oblatix.CyveTor.Shared.Timelines;

public interface ITimelineService
{
    Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

    Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken);

    Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes every timeline of the owner.
    /// </summary>
    Task DeleteAsync(TimelineOwner owner, CancellationToken cancellationToken);

    Task DeleteCyveTorWebsAssignmentsForUserAsync(int userId, LiveAssignmentUpdater assignmentUpdater, CancellationToken cancellationToken);
}
