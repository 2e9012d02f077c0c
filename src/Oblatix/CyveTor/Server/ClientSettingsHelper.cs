using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared;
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
    /// A server URL must be absolute; without content there is nothing to check unless it is required.
    /// </summary>
    public static void ValidateObject(DeploymentFileDto? content, bool allowMissing)
    {
        if (content is null && !allowMissing)
        {
            throw new InvalidOperationException("There are no deployment settings.");
        }

        if (content?.Server?.Url is { } url && !Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            throw new OperationValidationException($"Invalid server URL: {url}");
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
