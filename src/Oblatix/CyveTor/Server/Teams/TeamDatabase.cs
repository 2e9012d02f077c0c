using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams;

public class TeamDatabase
{
    private const string Collection = "teams";
    private readonly DocumentDatabase _documentDatabase;

    public TeamDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<IEnumerable<Team>> GetAllAsync(CancellationToken cancellationToken) =>
        await _documentDatabase.GetAllAsync<Team>(Collection, cancellationToken).ConfigureAwait(false);

    public async Task SaveAsync(Team team, CancellationToken cancellationToken)
    {
        await _documentDatabase.SaveAsync(Collection, team.Id.ToString(), team, cancellationToken).ConfigureAwait(false);
    }
}
