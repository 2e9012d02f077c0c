/*
 * Represents Windows accounts as user sources and resolves them by account-name translation and
 * directory lookups. The finder turns a name or SID into a WindowsUser whose key is the SID string
 * and whose username is the translated account name. It passes its own GetUserDetailsAsync as the
 * lookup delegate. That delegate searches the local machine, then the domain, on a pool thread.
 * WindowsUser waits on it with a timeout, then falls back to well-known SID handling and finally
 * to just the username.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Windows;

namespace Oblatix.CyveTor.Server.Users
{
    [SupportedOSPlatform("windows")]
    public class WindowsUser : IUserSource
    {
        /// <summary>
        /// Maps a SID string to directory details; the finder supplies its own GetUserDetailsAsync
        /// here.
        /// </summary>
        private readonly Func<string, CancellationToken, Task<UserDetails?>>? _getUserDetailsBySidAsync;

        public string UserType => "Windows";

        public string UserKey { get; }

        public string Username { get; }

        /// <summary>
        /// The user@domain name of the account in the domain, or null where it has none.
        /// </summary>
        public string? UserPrincipalName => UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), IdentityType.Sid, UserKey)?.UserPrincipalName;

        public WindowsUser(
            string securityId,
            string username,
            Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
        {
            UserKey = securityId;
            Username = username;
            _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
        }

        public static WindowsUser Create(
            WindowsIdentity windowsIdentity,
            Func<string, CancellationToken, Task<UserDetails>>? getUserDetailsBySidAsync = null)
        {
            if (windowsIdentity is null)
            {
                throw new ArgumentNullException(nameof(windowsIdentity));
            }

            // An anonymous identity has no SID to serve as the user key.
            if (windowsIdentity.User is null)
            {
                throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
            }

            return new WindowsUser(windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
        }

        /// <summary>
        /// Requires a lookup delegate, which the finder always supplies. Fallback order: directory
        /// details found within the timeout, then well-known SID handling, then the user's own
        /// DOMAIN\name.
        /// </summary>
        public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            UserDetails? userDetails = null;
            try
            {
                // If the timeout passes, WaitAsync throws TimeoutException, which is swallowed
                // below, though the lookup task itself keeps running; cancellation still
                // propagates as OperationCanceledException.
                userDetails = await _getUserDetailsBySidAsync!(UserKey, cancellationToken).WaitAsync(timeout, cancellationToken);
            }
            catch (TimeoutException)
            {
            }

            return userDetails ??
                SharedWindowsHelper.HandleWellKnownSid(UserKey, Username) ??
                new UserDetails(Username);
        }
    }

    public class WindowsUserFinder : IWindowsUserFinder
    {
        [SupportedOSPlatform("windows")]
        public WindowsUser? Find(string username)
        {
            // Names already written as DOMAIN\name or user@domain are used as given; a bare name
            // gets the machine's NetBIOS domain prefix, so alice becomes that domain plus \alice.
            var uname = username.Contains('\\') || username.Contains('@') ? username : SharedWindowsHelper.GetMachineNetBiosDomain() + @"\" + username;
            var ntAccount = new NTAccount(uname);

            try
            {
                return FindByIdentityReference(ntAccount.Translate(typeof(SecurityIdentifier)));
            }
            catch (SystemException)
            {
                // Translation failures, including IdentityNotMappedException, derive from
                // SystemException and are treated as no such user.
                return null;
            }
        }

        [SupportedOSPlatform("windows")]
        public WindowsUser? FindBySecurityId(string securityIdentifier)
        {
            // Unlike Find, a malformed SID string throws from the SecurityIdentifier constructor
            // instead of returning null.
            return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
        }

        [SupportedOSPlatform("windows")]
        public IReadOnlyList<DirectoryUser> FindUsersWithSamAccountName(string samAccountName)
        {
            using var context = new PrincipalContext(ContextType.Domain);
            using var searcher = new PrincipalSearcher(new UserPrincipal(context) { SamAccountName = samAccountName });
            // ToList materializes the results before the using declarations dispose the searcher
            // and context.
            return searcher.FindAll().Select(a => new DirectoryUser(a.DistinguishedName, a.DisplayName)).ToList();
        }

        [SupportedOSPlatform("windows")]
        public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
        {
            // The directory calls block, so they run on a pool thread; passing the token also
            // keeps the work from starting if cancellation was already requested.
            return Task.Run(
                () =>
                {
                    try
                    {
                        // Machine accounts are checked before the domain, and the first result
                        // with a non-null name wins; a domain SID not found locally falls through
                        // to the Domain context.
                        var contextTypes = new[]
                        {
                            ContextType.Machine,
                            ContextType.Domain
                        };

                        foreach (var contextType in contextTypes)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var result = GetUserDetails(securityIdentifier, contextType);
                            cancellationToken.ThrowIfCancellationRequested();

                            if (result?.Name != null)
                            {
                                return result;
                            }
                        }
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // Cancellation seen inside the loop is not caught, so the task is
                        // cancelled; other errors are logged and yield null.
                        ApplicationLog.WriteError(ex);
                    }

                    return null;
                },
                cancellationToken);
        }

        [SupportedOSPlatform("windows")]
        private UserDetails? GetUserDetails(string uname, ContextType contextType)
        {
            try
            {
                using var machineContext = new PrincipalContext(contextType);
                // The caller passes a SID string here, and the string overload of FindByIdentity
                // resolves it.
                using var principal = UserPrincipal.FindByIdentity(machineContext, uname);
                if (principal != null)
                {
                    // DisplayName is preferred, with the principal's Name as the fallback; the
                    // email may be null.
                    return new UserDetails(principal.DisplayName ?? principal.Name, principal.EmailAddress);
                }
            }
            catch (Exception ex)
            {
                // Errors for one context are logged and yield null, so the caller's loop moves on
                // to the next context.
                ApplicationLog.WriteError(ex);
            }

            return null;
        }

        [SupportedOSPlatform("windows")]
        private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
        {
            try
            {
                var ntAccount = identityReference.Translate(typeof(NTAccount));
                // An identity with no account mapping throws IdentityNotMappedException from
                // Translate, which becomes null below.
                return new WindowsUser(identityReference.ToString(), ntAccount.Value, GetUserDetailsAsync);
            }
            catch (IdentityNotMappedException)
            {
                return null;
            }
        }
    }
}
