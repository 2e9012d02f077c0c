/*
 * A snapshot answers dotted-path reads from one JSON tree of a settings scope. The updater adds
 * writes to that same tree, which GlobalAppSettings hands over as a private deep copy, and commits
 * it back through its owner. Disposing the updater releases the owner's update lock, which must
 * happen for any later updater to be handed out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.AppSettings;

internal class GlobalAppSettingsSnapshot : IGlobalAppSettingsSnapshot
{
    /// <summary>
    /// Camel-casing names means a record set with Set is stored as "enabled" rather than "Enabled",
    /// matching lower-case paths read back.
    /// </summary>
    protected static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

    protected readonly JObject Root;

    public GlobalAppSettingsSnapshot(JObject root)
    {
        Root = root;
    }

    public T? Get<T>(string path)
    {
        var token = Root.SelectToken(path);
        // A missing path and an explicit null both give default, so Get<bool> yields false and
        // Get<string> yields null.
        return token is null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
    }
}

internal sealed class GlobalAppSettingsUpdater : GlobalAppSettingsSnapshot, IGlobalAppSettingsUpdater
{
    private readonly GlobalAppSettings _owner;
    private readonly string _scope;
    private Action? _release;

    public GlobalAppSettingsUpdater(GlobalAppSettings owner, string scope, JObject root, Action release) : base(root)
    {
        _owner = owner;
        _scope = scope;
        _release = release;
    }

    public void Set(string path, object? value)
    {
        // Each name before the last must lead to an object; any missing or non-object value there
        // is replaced by an empty object, discarding it. For "workTime.customWorkTime",
        // Root["workTime"] is made an object if needed, then "customWorkTime" is written into it.
        var names = path.Split('.');
        var node = Root;
        foreach (var name in names[..^1])
        {
            if (node[name] is not JObject next)
            {
                node[name] = next = new JObject();
            }

            node = next;
        }

        node[names[^1]] = value is null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
    }

    /// <summary>
    /// ToArray copies the names, so a caller can Delete keys while iterating the result.
    /// </summary>
    public IEnumerable<string> GetAllRootKeys() => Root.Properties().Select(a => a.Name).ToArray();

    public void Delete(string key) => Root.Remove(key);

    /// <summary>
    /// The owner deep-copies Root when committing, so Set calls after a commit do not change the
    /// committed settings.
    /// </summary>
    public Task CommitAsync(CancellationToken cancellationToken) => _owner.CommitAsync(_scope, Root, cancellationToken);

    public void Dispose()
    {
        // The exchange makes the release run once at most, even when disposed twice or from two
        // threads.
        Interlocked.Exchange(ref _release, null)?.Invoke();
    }
}
