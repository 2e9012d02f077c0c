namespace Oblatix.CyveTor.Server;

/// <summary>
/// Validates a licence name and key; null when there is no such licence.
/// </summary>
internal interface ILicenseService
{
    AttendanceRecord? GetLicenseInfo(string? licenseName, string? licenseKey);
}
