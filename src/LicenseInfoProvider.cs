/*
 * Resolves the current licensing identity from the global client settings. The stored license
 * string is parsed into a tag pair. An all-hostnames tag yields the unrestricted identity with no
 * service call; any other tag is looked up by key and value.
 */
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;

internal class LicenseInfoProvider
{
    private readonly GlobalAppSettings _settings;

    private readonly ILicenseService _licenseService;

    public LicenseInfoProvider(GlobalAppSettings settings, ILicenseService licenseService)
    {
        this._settings = settings;
        this._licenseService = licenseService;
    }

    public CurrentIdentity GetLicenseInfo()
    {
        var settings = _settings
            .GetSnapshotForGlobalScope()
            .GetClientSettings()
            .DeserializeGlobal();

        var licensing = settings?.Licensing;

        ClientSettingsHelper.Normalize(licensing);

        var license = TagPair.Parse(licensing?.License);

        var hasLicense = license != null;
        if(hasLicense == false)
        {
            // Missing or blank license text parses to null, so there is no identity.
            return null;
        }

        var allHostnamesValid = license.Kind == TagKind.AllHostnamesValid;
        if(allHostnamesValid)
        {
            return CurrentIdentity.Unrestricted;
        }

        var record = _licenseService.GetLicenseInfo(license.Key, license.Value);
        var hasRecord = record != null;

        if(hasRecord == false)
        {
            // The service found no matching record, so no identity is returned.
            return null;
        }

        return new(license, record);
    }
}
