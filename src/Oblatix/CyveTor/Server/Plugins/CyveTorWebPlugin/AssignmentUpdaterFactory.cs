using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;

/// <summary>
/// Changes the CyveTor Webs assignments, which are kept as one document.
/// </summary>
public class AssignmentUpdaterFactory
{
    private readonly DocumentDatabase _documentDatabase;

    public AssignmentUpdaterFactory(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken)
    {
        var assignments = await _documentDatabase.GetAsync<List<Assignment>>("cyveTorWebs", "assignments", cancellationToken).ConfigureAwait(false);
        return new AssignmentUpdater(_documentDatabase, assignments ?? []);
    }

    /// <summary>
    /// An updater whose changes are committed when it is disposed.
    /// </summary>
    public LiveAssignmentUpdater CreateLive(int createdByUserId) => new(CreateAsync(CancellationToken.None));
}

public record Assignment(int UserId);

public class AssignmentUpdater : IDisposable
{
    private readonly DocumentDatabase _documentDatabase;
    private readonly List<Assignment> _assignments;

    public AssignmentUpdater(DocumentDatabase documentDatabase, List<Assignment> assignments)
    {
        _documentDatabase = documentDatabase;
        _assignments = assignments;
    }

    public void DeleteAll() => _assignments.Clear();

    public void DeleteRange(Func<Assignment, bool> predicate) => _assignments.RemoveAll(a => predicate(a));

    public Task CommitAsync(CancellationToken cancellationToken) => _documentDatabase.SaveAsync("cyveTorWebs", "assignments", _assignments, cancellationToken);

    public void Dispose()
    {
    }
}

public class LiveAssignmentUpdater : IDisposable, IAsyncDisposable
{
    private readonly Task<AssignmentUpdater> _updater;
    private bool _committed;

    public LiveAssignmentUpdater(Task<AssignmentUpdater> updater)
    {
        _updater = updater;
    }

    public async Task DeleteRangeAsync(Func<Assignment, bool> predicate) => (await _updater.ConfigureAwait(false)).DeleteRange(predicate);

    public async ValueTask DisposeAsync()
    {
        if (!_committed)
        {
            _committed = true;
            await (await _updater.ConfigureAwait(false)).CommitAsync(CancellationToken.None).ConfigureAwait(false);
        }
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
}
