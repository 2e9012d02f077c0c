namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

public class ClientSettingsLicensingDto
{
    /// <summary>
    /// The licence tag as <see cref="TagPair.Describe"/> writes it.
    /// </summary>
    public string? License { get; set; }
}
