using System.Reactive.Subjects;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Keeps the settings as one JSON tree for each scope. The global scope starts from the
/// configuration section "Settings"; what an updater commits is stored under
/// &lt;DataDir&gt;/Settings as its difference from those defaults, so it lasts across restarts.
/// </summary>
public class GlobalAppSettings
{
    private const string GlobalScope = "Global";

    private readonly JObject _defaults;
    private readonly string _directory;
    private readonly Dictionary<string, JObject> _scopes = new();
    private readonly SemaphoreSlim _updateLock = new(1, 1);
    private readonly Subject<IGlobalAppSettingsSnapshot> _changed = new();

    public GlobalAppSettings(IConfiguration configuration, IHostEnvironment environment)
    {
        _defaults = ToJson(configuration.GetSection("Settings")) as JObject ?? new JObject();
        var dataDir = Path.GetFullPath(_defaults.Value<string>("DataDir") ?? "data", environment.ContentRootPath);
        _defaults["DataDir"] = dataDir;
        _directory = Path.Combine(dataDir, "Settings");
    }

    public IGlobalAppSettingsSnapshot GetSnapshot() => GetSnapshotForGlobalScope();

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => new GlobalAppSettingsSnapshot(GetScope(GlobalScope));

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken) => GetUpdaterAsync(GlobalScope, cancellationToken);

    /// <summary>
    /// The updater of the default scope, which is the global one.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken) => GetUpdaterForGlobalScopeAsync(cancellationToken);

    /// <summary>
    /// The updater of the innermost of the scopes.
    /// </summary>
    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, int? changedByUserId, CancellationToken cancellationToken) =>
        GetUpdaterAsync(scopes[^1].ToString(), cancellationToken);

    /// <summary>
    /// Announces every committed snapshot.
    /// </summary>
    public IDisposable Subscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => _changed.Subscribe(onChanged);

    /// <summary>
    /// One updater at a time; it holds a copy of the scope, which only CommitAsync stores.
    /// </summary>
    private async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(string scope, CancellationToken cancellationToken)
    {
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new GlobalAppSettingsUpdater(this, scope, (JObject)GetScope(scope).DeepClone(), () => _updateLock.Release());
    }

    internal async Task CommitAsync(string scope, JObject root, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(_directory);
        var difference = Difference(DefaultsOf(scope), root);
        await File.WriteAllTextAsync(Path.Combine(_directory, scope + ".json"), difference.ToString(), cancellationToken).ConfigureAwait(false);
        var committed = (JObject)root.DeepClone();
        lock (_scopes)
        {
            _scopes[scope] = committed;
        }

        _changed.OnNext(new GlobalAppSettingsSnapshot(committed));
    }

    private JObject GetScope(string scope)
    {
        lock (_scopes)
        {
            if (!_scopes.TryGetValue(scope, out var root))
            {
                root = (JObject)DefaultsOf(scope).DeepClone();
                var path = Path.Combine(_directory, scope + ".json");
                if (File.Exists(path))
                {
                    root.Merge(JObject.Parse(File.ReadAllText(path)), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
                }

                _scopes[scope] = root;
            }

            return root;
        }
    }

    private JObject DefaultsOf(string scope) => scope == GlobalScope ? _defaults : new JObject();

    /// <summary>
    /// What differs from the defaults; a default that is gone is stored as null.
    /// </summary>
    private static JObject Difference(JObject defaults, JObject root)
    {
        var difference = new JObject();
        foreach (var property in root.Properties())
        {
            var defaultValue = defaults[property.Name];
            if (property.Value is JObject value && defaultValue is JObject defaultObject)
            {
                var inner = Difference(defaultObject, value);
                if (inner.HasValues)
                {
                    difference[property.Name] = inner;
                }
            }
            else if (!JToken.DeepEquals(property.Value, defaultValue))
            {
                difference[property.Name] = property.Value.DeepClone();
            }
        }

        foreach (var property in defaults.Properties().Where(a => root[a.Name] is null))
        {
            difference[property.Name] = JValue.CreateNull();
        }

        return difference;
    }

    /// <summary>
    /// Configuration sections whose keys are all numbers become arrays.
    /// </summary>
    private static JToken ToJson(IConfigurationSection section)
    {
        var children = section.GetChildren().ToArray();
        if (children.Length == 0)
        {
            return section.Value is null ? new JObject() : new JValue(section.Value);
        }

        if (children.All(a => int.TryParse(a.Key, out _)))
        {
            return new JArray(children.OrderBy(a => int.Parse(a.Key)).Select(ToJson));
        }

        return new JObject(children.Select(a => new JProperty(a.Key, ToJson(a))));
    }
}
