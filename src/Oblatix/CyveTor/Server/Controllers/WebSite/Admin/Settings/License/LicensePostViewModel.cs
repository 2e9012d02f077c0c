/*
 * Post body: LicenseType picks "license" (name and key used) or "trial".
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;

public class LicensePostViewModel
{
    public string? LicenseType { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseKey { get; set; }
}
