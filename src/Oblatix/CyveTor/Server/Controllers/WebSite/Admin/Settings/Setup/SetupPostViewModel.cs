/*
 * Carries the setup form fields: server URL, data folder choice, log-on account and client
 * credentials, and flags for password updates and authentication modes. The string properties are
 * initialized with default!, so they start null despite being declared non-nullable.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    public class SetupPostViewModel
    {
        public string ServerUrl { get; set; } = default!;
        public string DataFolderOption { get; set; } = default!;
        public string DataFolder { get; set; } = default!;
        public string LogOnAs { get; set; } = default!;
        public string ClientUsername { get; set; } = default!;
        public string ClientPassword { get; set; } = default!;
        public bool UpdateClientPassword { get; set; } = default!;
        public bool UpdatePassword { get; set; } = default!;
        public bool LogOnAsFollowingMtAuth { get; set; } = default!;
        public string ClientUsernameMtAuth { get; set; } = default!;
        public bool SendAsFollowingUser { get; set; }
    }
}
