// Stand-in for the licence-key validation, which the product does with an outside licensing
// library that is not available here. It finds no licence for any name and key, ever.
using Oblatix.CyveTor.Server;

internal class LicenseService : ILicenseService
{
    public AttendanceRecord? GetLicenseInfo(string? licenseName, string? licenseKey) => null;
}
