/*
 * Reads, lists and deletes timeline documents in the "timelines" collection of the document store,
 * keyed by timeline key. Deleting by owner loads every stored timeline and deletes those whose
 * owner has the given user id. A user's assignments are removed through the updater the caller
 * passes in, not through the store.
 */
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Timelines;

/// <summary>
/// The timelines in the document store, by timeline key.
/// </summary>
public class TimelineService : ITimelineService
{
    /// <summary>
    /// Public so that other code, such as the tag import, saves into this same collection.
    /// </summary>
    public const string Collection = "timelines";
    private readonly DocumentDatabase _documentDatabase;
    private readonly ILogger<TimelineService> _logger;

    public TimelineService(DocumentDatabase documentDatabase, ILogger<TimelineService> logger)
    {
        _documentDatabase = documentDatabase;
        _logger = logger;
    }

    public Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken) =>
        _documentDatabase.GetAsync<Timeline>(Collection, timelineKey, cancellationToken);

    public async Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken) =>
        await _documentDatabase.GetAllAsync<Timeline>(Collection, cancellationToken).ConfigureAwait(false);

    public async Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId, CancellationToken cancellationToken)
    {
        await _documentDatabase.DeleteAsync(Collection, timelineKey, cancellationToken).ConfigureAwait(false);
        // Logged only after the delete returns, so a delete that throws leaves no log entry; the
        // reason appears nowhere but the log.
        _logger.LogInformation("Timeline {TimelineKey} deleted: {Reason}", timelineKey, reason);
    }

    public Task DeleteAsync(TimelineOwner owner, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<Timeline>(Collection, a => a.Owner?.UserId == owner.UserId, cancellationToken);

    public Task DeleteCyveTorWebsAssignmentsForUserAsync(int userId, LiveAssignmentUpdater assignmentUpdater, CancellationToken cancellationToken) =>
        assignmentUpdater.DeleteRangeAsync(a => a.UserId == userId);
}
