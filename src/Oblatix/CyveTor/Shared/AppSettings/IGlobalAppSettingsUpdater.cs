namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// A copy of one settings scope. CommitAsync stores it; disposing it uncommitted changes nothing.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    void Set(string path, object? value);

    IEnumerable<string> GetAllRootKeys();

    void Delete(string key);

    Task CommitAsync(CancellationToken cancellationToken);
}
