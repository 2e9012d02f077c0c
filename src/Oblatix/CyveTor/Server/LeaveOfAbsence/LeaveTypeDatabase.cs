using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// The leave types, each made by a user.
/// </summary>
public class LeaveTypeDatabase
{
    private const string Collection = "leaveTypes";
    private readonly DocumentDatabase _documentDatabase;

    public LeaveTypeDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task DeleteLeaveTypesOfUserAsync(int userId, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<LeaveType>(Collection, a => a.UserId == userId, cancellationToken);

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<LeaveType>(Collection, _ => true, cancellationToken);
}

public record LeaveType(int Id, int UserId);
