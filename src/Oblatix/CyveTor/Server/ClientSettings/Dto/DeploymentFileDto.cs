namespace Oblatix.CyveTor.Server.ClientSettings.Dto;

/// <summary>
/// The settings file that the tracker client is deployed with.
/// </summary>
public class DeploymentFileDto
{
    public ClientSettingsServerDto? Server { get; set; }

    public string? _override { get; set; }
}

public class ClientSettingsServerDto
{
    public string? Url { get; set; }

    public string? Password { get; set; }
}
