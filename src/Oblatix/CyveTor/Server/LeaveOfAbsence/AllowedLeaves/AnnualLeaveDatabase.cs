using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;

public class AnnualLeaveDatabase
{
    private const string Collection = "annualLeaves";
    private readonly DocumentDatabase _documentDatabase;

    public AnnualLeaveDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public async Task<IEnumerable<AnnualLeave>> GetAllAsync(CancellationToken cancellationToken) =>
        await _documentDatabase.GetAllAsync<AnnualLeave>(Collection, cancellationToken).ConfigureAwait(false);

    public Task DeleteAsync(int id, CancellationToken cancellationToken) => _documentDatabase.DeleteAsync(Collection, id.ToString(), cancellationToken);

    public Task DeleteForUserAsync(int userId, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<AnnualLeave>(Collection, a => a.UserId == userId, cancellationToken);
}

public record AnnualLeave(int Id, int UserId);
