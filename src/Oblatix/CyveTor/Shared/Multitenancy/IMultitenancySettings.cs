using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface IMultitenancySettings
{
    bool Enabled { get; }
}

public class MultitenancySettings : IMultitenancySettings
{
    private readonly GlobalAppSettings _settings;

    public MultitenancySettings(GlobalAppSettings settings)
    {
        _settings = settings;
    }

    public bool Enabled => _settings.GetSnapshot().MultitenancyEnabled();
}
