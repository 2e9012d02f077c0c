namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// An immutable view of one settings scope. Paths are dotted, for example "multitenancy.enabled".
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
    T? Get<T>(string path);

    string AuthenticationType() => Get<string>("authenticationType") ?? "CyveTor";
}
