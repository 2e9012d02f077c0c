using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Notifications;

public class NotificationService
{
    private readonly DocumentDatabase _documentDatabase;

    public NotificationService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<Notification>("notifications", a => a.UserId == userId, cancellationToken);
}

public record Notification(int Id, int UserId);
