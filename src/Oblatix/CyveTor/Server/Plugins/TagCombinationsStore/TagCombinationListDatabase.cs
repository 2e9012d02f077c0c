using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

public class TagCombinationListDatabase
{
    private const string Collection = "tagCombinationLists";
    private readonly DocumentDatabase _documentDatabase;

    public TagCombinationListDatabase(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    public Task DeleteForUserAsync(int userId, CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<TagCombinationList>(Collection, a => a.UserId == userId, cancellationToken);

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) =>
        _documentDatabase.DeleteAllAsync<TagCombinationList>(Collection, _ => true, cancellationToken);
}

public record TagCombinationList(int Id, int UserId);
