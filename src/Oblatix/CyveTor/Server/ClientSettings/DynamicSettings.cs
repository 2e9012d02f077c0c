using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Server.ClientSettings;

/// <summary>
/// A JSON object of client settings, changed one entry at a time.
/// </summary>
public class DynamicSettings
{
    private readonly JObject _settings;

    public DynamicSettings(string? json)
    {
        _settings = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
    }

    public DynamicSettings Update(string key, object value)
    {
        _settings[key] = JToken.FromObject(value);
        return this;
    }

    public string Serialize() => _settings.ToString(Formatting.None);
}
