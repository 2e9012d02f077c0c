using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Setup.DatabaseHandling;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    [Route("ui-api/setup")]
    public class SetupController : Controller
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserDatabase _userDatabase;
        private readonly ILogger<SetupController> _logger;

        public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _globalAppSettings = globalAppSettings;
            _userDatabase = userDatabase;
            _logger = logger;
        }

        [HttpGet]
        [Route("")]
        [Authorize]
        public DeploymentFileDto Get()
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            DeploymentFileDto content = _globalAppSettings.GetSnapshot().GetDeploymentContent();

            // Validation runs before returning, with true as the second argument; CheckUser passes
            // false.
            ClientSettingsHelper.ValidateObject(content, true);

            return content;
        }

        [HttpGet]
        [Route("checkUser")]
        [Authorize]
        public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword,
            CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            try
            {
                // A null or empty name is rejected before any lookup.
                if (string.IsNullOrEmpty(clientUsername)) return ClientValidStatus.Invalid;
                
                var globalAppSettings = _globalAppSettings.GetSnapshot();

                if (globalAppSettings.AuthenticationType() == "CyveTor")
                {
                    // The key is lowercased, so the lookup does not depend on the letter case the
                    // admin typed.
                    var serverUsers = await _userDatabase.GetAsync(
                        UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", clientUsername.ToLower()),
                        cancellationToken);

                    if (serverUsers.Length == 0) return ClientValidStatus.Invalid;

                    // A user counts as unlocked when LockSecret is null; if every match is locked
                    // the result is Locked. Two or more unlocked matches make SingleOrDefault
                    // throw, which the catch turns into Invalid.
                    var serverUser = serverUsers.SingleOrDefault(a => a.LockSecret == null);

                    return serverUser == null ? ClientValidStatus.Locked : ClientValidStatus.Valid;
                }

                var logOnAsArr = clientUsername.Split('\\');

                if (logOnAsArr.Length != 2)
                    return ClientValidStatus.Invalid;

                // Without a new password, the one already stored in the deployment content is
                // checked; a missing server section yields a null password.
                if (!updateClientPassword)
                {
                    var content = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                    
                    ClientSettingsHelper.ValidateObject(content, false);
                    
                    clientPassword = content?.Server?.Password;
                }

                return CheckWindowsUser(logOnAsArr[0], logOnAsArr[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
            }
            catch (Exception ex)
            {
                // Any failure, database errors included, is logged and reported as Invalid rather
                // than as an error response.
                _logger.LogError(ex, "Error checking user {user}", clientUsername);

                return ClientValidStatus.Invalid;
            }
        }

        [HttpPost]
        [Route("")]
        [Authorize]
        public object Post(CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            Response.ContentType = MediaTypes.ApplicationJson;
            // Makes the browser save the body as CyveTorTrackerSettings.json.
            Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");

            DeploymentFileDto content = _globalAppSettings.GetSnapshot().GetDeploymentContent();

            // Missing content or server section becomes empty objects, and a missing URL falls
            // back to this request's scheme and host.
            content ??= new DeploymentFileDto();

            content.Server ??= new ClientSettingsServerDto();

            content.Server.Url ??= $"{Request.Scheme}://{Request.Host}";

            // The downloaded file always carries _override set to forbid, whatever the stored
            // content held.
            content._override = "forbid";

            // Null values are omitted, so unset optional settings do not appear in the file.
            return Json(content, new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        private bool CheckWindowsUser(string machine, string user, string password)
        {
            // A machine part equal to the local machine name, in any case, validates against the
            // local account store; any other name is treated as a domain.
            var contextType = machine.EqualsIgnoringCase(Environment.MachineName)
                ? ContextType.Machine
                : ContextType.Domain;
            
            try
            {
                using var pc = new PrincipalContext(contextType, machine);
                return pc.ValidateCredentials(user, password);
            }
            catch (Exception e)
            {
                // Connection or lookup errors count as a failed check.
                _logger.LogError(e, "Error checking Windows user {user}", user);

                return false;
            }
        }
    }
}
