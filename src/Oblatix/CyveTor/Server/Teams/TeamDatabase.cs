/*
 * Stores teams as documents in the "teams" collection keyed by team id. After each save it
 * publishes the saved team to Saved subscribers.
 */
using System.Reactive.Subjects;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams;

public class TeamDatabase
{
    private const string Collection = "teams";
    private readonly DocumentDatabase _documentDatabase;
    /// <summary>
    /// Synchronize serializes OnNext calls, so saves running at the same time never notify
    /// subscribers concurrently.
    /// </summary>
    private readonly ISubject<TeamSaved> _saved = Subject.Synchronize(new Subject<TeamSaved>());

    public TeamDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    /// <summary>
    /// Yields each team after <see cref="SaveAsync"/> has stored it.
    /// </summary>
    public IObservable<TeamSaved> Saved => _saved;

    public async Task<IEnumerable<Team>> GetAllAsync(CancellationToken cancellationToken) =>
        await _documentDatabase.GetAllAsync<Team>(Collection, cancellationToken).ConfigureAwait(false);

    public async Task SaveAsync(Team team, CancellationToken cancellationToken)
    {
        await _documentDatabase.SaveAsync(Collection, team.Id.ToString(), team, cancellationToken).ConfigureAwait(false);
        // Raised only after the write has finished; a save that throws never reaches this line, so
        // no event goes out for it.
        _saved.OnNext(new TeamSaved(team));
    }
}
