/*
 * Turns each TeamSaved event into a request for the updater scheduler to run one second later.
 * Events are handled on the task pool rather than on the publisher's thread. Start subscribes only
 * if no subscription exists. Stop disposes the subscription and clears it, so a later Start can
 * subscribe again.
 */
using System;
using System.Reactive.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver
{
    private readonly IObservable<TeamSaved> _teamSavedObservable;
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
    private IDisposable? _subscription;

    public PrimaryTeamSavedObserver(IObservable<TeamSaved> teamSavedObservable,
        PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler)
    {
        _teamSavedObservable = teamSavedObservable;
        _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    }

    public void Start()
    {
        if (_subscription != null)
        {
            return;
        }

        _subscription = _teamSavedObservable.ObserveOn(Schedulers.TaskPool).Subscribe(_ =>
        {
            _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1));
        });
    }

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }
}
