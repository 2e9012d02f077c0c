using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The users' leaves of absence.
/// </summary>
public class LeaveService
{
    private readonly DocumentDatabase _documentDatabase;

    public LeaveService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<Leave>("leaves", a => a.UserId == userId, cancellationToken);
}

public record Leave(int Id, int UserId);
