using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// Starts every <see cref="IStartupService"/> when the host starts and stops them, in reverse
/// order, when it stops.
/// </summary>
public class StartupServicesHost : IHostedService
{
    private readonly IStartupService[] _services;

    public StartupServicesHost(IEnumerable<IStartupService> services)
    {
        _services = services.ToArray();
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        foreach (var service in _services)
        {
            await service.StartAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        foreach (var service in _services.Reverse())
        {
            await service.StopAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
