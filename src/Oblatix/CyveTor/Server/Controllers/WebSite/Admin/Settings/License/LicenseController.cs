/*
 * Admin settings API for viewing, validating and saving the server license. Get reads the stored
 * license and maps it to a view model; Check validates a name and key without saving; Post stores
 * a new license or switches to trial mode. Every action requires the EditSettings operation, but
 * the read actions quietly return null or an empty result instead of failing, while Post asserts
 * it. Dates arrive from the license data as date-only values and are widened to DateTime at
 * midnight for the UI.
 */
using Oblatix.CyveTor.Server.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

[Route("ui-api/license")]
public class LicenseController : Controller
{
    private readonly ILicenseService _licenseDataProvider;
    private readonly LicenseInfoProvider _licenseReader;
    private readonly LicenseSettingsUpdater _licenseWriter;
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

    /// <summary>
    /// The license services are resolved from the container here, so a missing registration fails
    /// when the controller is built, not on first use.
    /// </summary>
    public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
    {
        _licenseDataProvider = serviceProvider.GetRequiredService<ILicenseService>();
        _licenseReader = serviceProvider.GetRequiredService<LicenseInfoProvider>();
        _licenseWriter = serviceProvider.GetRequiredService<LicenseSettingsUpdater>();
        _authorizationTokenAccessor = authorizationTokenAccessor;
    }

    [Authorize]
    [HttpGet]
    public LicenseViewModel? Get()
    {
        // An unauthorized caller gets an empty response, not an error status, so the UI cannot
        // tell this apart from "no license".
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings) == false) return null;

        var license = _licenseReader.GetLicenseInfo();
        if (license == null) return null;

        // A trial has no name or key to show, so only the type and quantity are returned; the
        // trial branch still assumes Metadata is present.
        if (license.LicenseId.Kind == TagKind.AllHostnamesValid)
        {
            return new LicenseViewModel
            {
                LicenseType = "trial",
                Quantity = license.Metadata!.Quantity,
            };
        }

        // Metadata.Label is exposed as LicenseKeyHash; EffectiveDate becomes
        // FreeUpgradeExpirationDate at midnight, or null when absent.
        return new LicenseViewModel
        {
            LicenseType = "license",
            LicenseName = license.LicenseId!.Key,
            LicenseKey = license.LicenseId!.Value,
            FreeUpgradeExpirationDate = license.Metadata!.EffectiveDate?.ToDateTime(TimeOnly.MinValue),
            Quantity = license.Metadata.Quantity,
            LicenseKeyHash = license.Metadata.Label,
        };
    }

    [Authorize]
    [HttpGet]
    [Route("check")]
    public LicenseCheckResult Check(string licenseName, string licenseKey)
    {
        // Same permission rule as Get, but answering with the all-null preset keeps the return
        // type non-null.
        if (_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings) == false) return LicenseCheckResult.Null;

        try
        {
            // Surrounding whitespace from pasted input is trimmed before lookup; a null name or
            // key is passed on as null.
            var licenseInfo = _licenseDataProvider.GetLicenseInfo(licenseName?.Trim(), licenseKey?.Trim());
            // A null lookup means the name and key did not match and maps to InvalidLicenseKey.
            return licenseInfo == null
                ? LicenseCheckResult.InvalidLicenseKey
                : licenseInfo.IsActive
                    ? LicenseCheckResult.Expired
                    : new LicenseCheckResult(null, licenseInfo.EffectiveDate?.ToDateTime(TimeOnly.MinValue), licenseInfo.Quantity);
        }
        catch (SHA1EncryptionNotSupportedException)
        {
            // A key that needs SHA1 support the platform lacks is reported as a distinct error
            // code, not an invalid key.
            return LicenseCheckResult.SHA1NotSupported;
        }
    }

    [Authorize]
    [HttpPost]
    public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
    {
        // Unlike the read actions, saving requires the permission outright rather than returning
        // silently.
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

        TagPair license;
        switch (viewModel.LicenseType)
        {
            case "license":
                license = TagPair.Create(viewModel.LicenseName!, viewModel.LicenseKey!);
                break;
            case "trial":
                // Trial mode is stored as an empty tag pair, which Get later reads back as the
                // AllHostnamesValid kind.
                license = TagPair.Empty;
                break;
            // Any other or missing LicenseType leaves the stored license unchanged and still
            // returns success.
            default:
                return;
        }
        await _licenseWriter.UpdateLicenseAsync(license, cancellationToken);
    }
}
