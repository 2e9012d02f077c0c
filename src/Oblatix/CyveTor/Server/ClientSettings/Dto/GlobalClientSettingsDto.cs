namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class GlobalClientSettingsDto
{
    public ClientSettingsLicensingDto? Licensing { get; set; }
}
