using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server;

public static class ClientSettingsHelper
{
    public static void Normalize(ClientSettingsLicensingDto? licensing)
    {
        if (licensing != null)
        {
            licensing.License = licensing.License?.Trim();
        }
    }

    public static void Validate(ClientSettingsLicensingDto licensing)
    {
        if (string.IsNullOrWhiteSpace(licensing.License))
        {
            throw new ArgumentException("The licence is missing.", nameof(licensing));
        }
    }

    /// <summary>
    /// Reads the global client settings, which keep the licensing entry under the key that
    /// <see cref="LicenseSettingsUpdater"/> writes it to.
    /// </summary>
    public static GlobalClientSettingsDto? DeserializeGlobal(this Shared.AppSettings.ClientSettings settings)
    {
        return settings.Global is null ? null : new GlobalClientSettingsDto
        {
            Licensing = JObject.Parse(settings.Global)[StringLookup.Get(35677)]?.ToObject<ClientSettingsLicensingDto>(),
        };
    }
}
