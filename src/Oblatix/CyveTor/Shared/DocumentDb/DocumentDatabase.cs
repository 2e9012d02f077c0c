/*
 * Keeps documents as JSON files in one folder per collection under Documents in the data folder,
 * which is fixed when the database is built. Lists come from the file system: GetAllAsync and
 * DeleteAllAsync walk the metadata from GetMetadataAsync in name order and load each document with
 * GetAsync. Saves go through a temporary file that is then moved over the document. Ids are
 * checked before any path is built.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// Keeps each document as one JSON file, &lt;DataDir&gt;/Documents/&lt;collection&gt;/&lt;id&gt;.json.
/// The typed databases are thin views over one collection each.
/// </summary>
public class DocumentDatabase
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
    private readonly string _root;

    public DocumentDatabase(GlobalAppSettings settings)
    {
        // Read once here; a later change to DataDir does not move an existing database.
        _root = Path.Combine(settings.GetSnapshotForGlobalScope().DataDir(), "Documents");
    }

    public async Task<T?> GetAsync<T>(string collection, string id, CancellationToken cancellationToken = default)
    {
        // An id that cannot name a document names none that is there.
        if (!IsValidId(id))
        {
            return default;
        }

        var path = GetPath(collection, id);
        if (!File.Exists(path))
        {
            return default;
        }

        await using var stream = File.OpenRead(path);
        // A file holding JSON null yields default; malformed JSON throws.
        return await JsonSerializer.DeserializeAsync<T>(stream, Options, cancellationToken).ConfigureAwait(false);
    }

    public async Task<T[]> GetAllAsync<T>(string collection, CancellationToken cancellationToken = default)
    {
        var documents = new List<T>();
        await foreach (var metadata in GetMetadataAsync(collection, DocumentQuery.All).WithCancellation(cancellationToken))
        {
            // A file removed after listing, or holding null, is skipped, so the array may be
            // shorter than the listing.
            if (await GetAsync<T>(collection, metadata.Id, cancellationToken).ConfigureAwait(false) is { } document)
            {
                documents.Add(document);
            }
        }

        return documents.ToArray();
    }

    public async Task SaveAsync<T>(string collection, string id, T document, CancellationToken cancellationToken = default)
    {
        // An invalid id throws here, before any folder or file is created.
        var path = GetPath(collection, id);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Written beside the document and moved over it, so that a reader at the same time gets the
        // old or the new document, never an empty or half-written one.
        var temporary = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            // The unique name keeps two saves of the same id from writing to one temporary file.
            await File.WriteAllBytesAsync(temporary, JsonSerializer.SerializeToUtf8Bytes(document, Options), cancellationToken).ConfigureAwait(false);
            File.Move(temporary, path, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is already gone and this does nothing;
            // after a failure it removes the partial file.
            File.Delete(temporary);
        }
    }

    public Task DeleteAsync(string collection, string id, CancellationToken cancellationToken = default)
    {
        // Not async, so an invalid id throws ArgumentException from the call itself rather than
        // through the returned task.
        File.Delete(GetPath(collection, id));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes the documents of the collection that match.
    /// </summary>
    public async Task DeleteAllAsync<T>(string collection, Func<T, bool> predicate, CancellationToken cancellationToken = default)
    {
        // The listing of each collection is sorted, and so fully read, before its first item is
        // yielded; deleting files during the loop therefore does not disturb it.
        await foreach (var metadata in GetMetadataAsync(collection, DocumentQuery.All).WithCancellation(cancellationToken))
        {
            if (await GetAsync<T>(collection, metadata.Id, cancellationToken).ConfigureAwait(false) is { } document && predicate(document))
            {
                await DeleteAsync(collection, metadata.Id, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The metadata of every document in the collections whose names match the pattern ("*" for all).
    /// </summary>
    public async IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string collectionPattern, DocumentQuery query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Before the first save no Documents folder exists, and the sequence is empty.
        if (!Directory.Exists(_root))
        {
            yield break;
        }

        foreach (var collection in new DirectoryInfo(_root).EnumerateDirectories(collectionPattern).OrderBy(a => a.Name))
        {
            // Only ".json" files are listed, so a temporary file left by a save, which ends in
            // ".tmp", never shows up as a document.
            foreach (var file in collection.EnumerateFiles("*.json").OrderBy(a => a.Name))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The id is the file name without ".json", and the update time is the file's last
                // write time.
                yield return new DocumentMetadata(collection.Name, Path.GetFileNameWithoutExtension(file.Name), file.LastWriteTimeUtc);
            }
        }

        await Task.CompletedTask.ConfigureAwait(false);
    }

    private string GetPath(string collection, string id)
    {
        if (!IsValidId(id))
        {
            throw new ArgumentException($"Invalid document id: {id}", nameof(id));
        }

        return Path.Combine(_root, collection, id + ".json");
    }

    /// <summary>
    /// Rejects null, empty, "." and "..", and any name holding a character invalid in file names,
    /// path separators among them, so a valid id names one file directly inside its collection
    /// folder.
    /// </summary>
    private static bool IsValidId(string? id) =>
        !string.IsNullOrEmpty(id) && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && id is not ("." or "..");
}

public record DocumentMetadata(string Collection, string Id, DateTime? UpdatedUtcTime);

public class DocumentQuery
{
    public static DocumentQuery All { get; } = new();
}
