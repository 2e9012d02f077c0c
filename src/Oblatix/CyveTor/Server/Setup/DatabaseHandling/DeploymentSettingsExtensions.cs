using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public static class DeploymentSettingsExtensions
{
    /// <summary>
    /// The deployment file kept in the settings under "deployment", if any.
    /// </summary>
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot settings) => settings.Get<DeploymentFileDto>("deployment");
}
