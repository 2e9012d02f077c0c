/*
 * Merges the tags of one timeline into another and stores the result in the timelines collection
 * under the target's key, replacing the stored target document.
 */
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.ServerTagging;

public class TagImportService
{
    private readonly DocumentDatabase _documentDatabase;

    public TagImportService(DocumentDatabase documentDatabase)
    {
        _documentDatabase = documentDatabase;
    }

    /// <summary>
    /// Stores the target with the tags of the source added (<see cref="TagMode.Append"/>).
    /// </summary>
    public Task ImportFromTimelineAsync(Timeline target, Timeline source, TagMode mode, CancellationToken cancellationToken)
    {
        // Union keeps the target's tags first and adds only source tags not yet present: target
        // [a, b] with source [b, c] gives [a, b, c]. The with expression copies the target, so the
        // caller's instance keeps its old tags.
        var imported = target with { Tags = target.Tags.Union(source.Tags).ToArray() };
        return _documentDatabase.SaveAsync(TimelineService.Collection, imported.TimelineKey, imported, cancellationToken);
    }
}
