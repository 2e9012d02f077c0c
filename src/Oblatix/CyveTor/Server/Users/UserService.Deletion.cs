/*
 * Marks a user as deleted and clears data tied to that user. Delete loads the user by id, stops if
 * there is none or it is already deleted, saves the deleted state, then passes the saved user to
 * RemoveAllUserReferences. Two private helpers remove the user's custom work-time entries from app
 * settings and delete the timelines the user owns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users {

  public partial class UserService : IUserService {
  public async Task Delete(int userId, CancellationToken cancellationToken) {
      using (Profiler.Task("UserService.Delete")) {
        var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

        // Returning early here makes a repeat call for the same id do nothing.
        if (user == null || user.Deleted)
          return;

        // call deleted=1 update before removing the settings, in order to trigger work time update
        user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);

        // The user returned by SaveAsync is passed on, not the one first loaded.
        await RemoveAllUserReferences(user, cancellationToken).ConfigureAwait(false);
      }
    }

    private async Task DeleteCustomWorkTimeAsync(int userId, CancellationToken cancellationToken) {
      var currentSettings = _globalAppSettings.GetSnapshot();

      IGlobalAppSettingsUpdater updater;
      // The updater comes from GetUpdaterAsync only when OpenIdConnect and multitenancy are both
      // on; otherwise the global-scope updater is used.
      if (currentSettings.AuthenticationType() == "OpenIdConnect"
         && currentSettings.MultitenancyEnabled()) {
        updater = await _globalAppSettings.GetUpdaterAsync(CancellationToken.None);
      } else {
        updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
      }

      using (updater) {
        var settings = updater.GetWorkTimeCustomWorkTime();

        var customWorkTimeSettingsToRemove = settings
          .Where(item => item.UserId == userId)
          .ToArray();

        // Nothing is committed when no entry has this user's id, so other users cause no settings
        // write.
        if (customWorkTimeSettingsToRemove.Any()) {
          settings.RemoveRange(customWorkTimeSettingsToRemove);

          updater.SetWorkTimeCustomWorkTime(settings);

          await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
      }
    }

    private async Task DeleteUserTimelinesAsync(int userId, CancellationToken cancellationToken) {
      var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
      // A timeline with no owner gives null here and never matches.
      var usersTimelines = timelines.Where(timeline => timeline.Owner?.UserId == userId);

      foreach (var timeline in usersTimelines) {
        await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", null, cancellationToken).ConfigureAwait(false);
      }
    }
  }
}
