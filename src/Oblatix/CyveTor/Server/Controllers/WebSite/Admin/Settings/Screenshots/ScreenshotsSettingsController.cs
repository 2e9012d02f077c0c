/*
 * Reads and saves the global screenshot settings for admins through two endpoints, both requiring
 * authentication and the EditScreenshotsSettings permission. The GET reads a snapshot from
 * GlobalAppSettings and hides the directory and retention days when authentication is
 * OpenIdConnect. The POST opens a global-scope updater, applies the change and commits it, but
 * decides the OpenIdConnect case from the injected IGlobalAppSettingsSnapshot instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Screenshots;
using Oblatix.CyveTor.Shared.Screenshots.Settings;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Screenshots
{
    [Route("ui-api/screenshotsSettings")]
    [Authorize]
    public class ScreenshotsSettingsController : Controller
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        private readonly GlobalAppSettings _globalAppSettings;

        public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor, IGlobalAppSettingsSnapshot appSettingsSnapshot,
            GlobalAppSettings globalAppSettings)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _appSettingsSnapshot = appSettingsSnapshot;
            _globalAppSettings = globalAppSettings;
        }

        [HttpGet]
        [Route("")]
        public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
        {
            var globalAppSettings = _globalAppSettings.GetSnapshot();
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

            var settings = globalAppSettings.GetScreenshotsSettings();

            // For any authentication type other than OpenIdConnect the directory and retention
            // days are returned too; for OpenIdConnect they stay null in the view model.
            if (globalAppSettings.AuthenticationType() != "OpenIdConnect")
            {
                return new ScreenshotsSettingsViewModel
                {
                    Enabled = settings.Enabled,
                    KeepDays = settings.KeepDays,
                    Dir = settings.Dir,
                };
            }

            return new ScreenshotsSettingsViewModel
            {
                Enabled = settings.Enabled,
            };
        }

        [HttpPost]
        [Route("")]
        public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string? path, bool isPathDefault, int? daysLimitValue)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

            // Under OpenIdConnect the request completes without changing anything, so a save from
            // the UI has no effect there.
            if (_appSettingsSnapshot.AuthenticationType() != "OpenIdConnect")
            {
                if (screenshotsEnabled)
                {
                    using var globalAppSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

                    // Enabling writes a whole new settings object: a default path is stored as
                    // null, and daysLimitValue is passed through as given, null included.
                    globalAppSettings.SetScreenshotsSettings(new ScreenshotsSettings(true,
                        isPathDefault ? null : path,
                        null,
                        daysLimitValue,
                        true));
                
                    // Nothing is persisted until CommitAsync. CancellationToken.None means a
                    // client disconnect does not abort the write.
                    await globalAppSettings.CommitAsync(CancellationToken.None);
                }
                else
                {
                    // Disabling only flips the enabled flag, so the stored directory and days stay
                    // as they were for a later re-enable.
                    using var globalAppSettings = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
                    globalAppSettings.SetScreenshotsEnabled(screenshotsEnabled);
                    await globalAppSettings.CommitAsync(CancellationToken.None);
                }
            }
        }
    }
}
