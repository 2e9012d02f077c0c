/*
 * Registers the observer, updater and scheduler as single instances, so every resolution from the
 * container gets the same object of each.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamsConfigurationExtensions
{
    public static ContainerBuilder RegisterPrimaryTeams(this ContainerBuilder builder)
    {
        builder.RegisterType<PrimaryTeamSavedObserver>().SingleInstance();
        builder.RegisterType<PrimaryTeamUpdater>().SingleInstance();
        builder.RegisterType<PrimaryTeamUpdaterScheduler>().SingleInstance();
        return builder;
    }
}
