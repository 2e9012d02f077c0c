/*
 * Immutable result of checking a license name and key: an error code string on failure or, on
 * success, the free upgrade expiration date and licensed quantity.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicenseCheckResult
{
    public string? ErrorMessage { get; }
    public DateTime? FreeUpgradeExpirationDate { get; }
    public int? Quantity { get; }

    public LicenseCheckResult(string? errorMessage, DateTime? freeUpgradeExpirationDate, int? quantity)
    {
        ErrorMessage = errorMessage;
        FreeUpgradeExpirationDate = freeUpgradeExpirationDate;
        Quantity = quantity;
    }

    /// <summary>
    /// Shared presets set at most ErrorMessage; Null leaves every property null and is what Check
    /// returns to callers without settings permission.
    /// </summary>
    public static LicenseCheckResult Null = new LicenseCheckResult(null, null, null);
    public static LicenseCheckResult InvalidLicenseKey = new LicenseCheckResult("Invalid", null, null);
    public static LicenseCheckResult Expired = new LicenseCheckResult("Expired", null, null);
    public static LicenseCheckResult SHA1NotSupported = new LicenseCheckResult("SHA1NotSupported", null, null);
}
