/*
 * Removes users together with the records that point at them, and keeps user display names in step
 * with Active Directory. Deleting one user by id and the sweep over users flagged as deleted both
 * go through DeleteUserOwnedObjects, which clears dependent data in a fixed order and removes the
 * user row last. The Windows-only methods read users from the user database, look accounts up by
 * SAM account name through the Windows user finder, and write new names back with RenameAsync.
 * Each step is awaited before the next, so a failure partway leaves the earlier steps applied.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Keyed async lock held per service instance, constructed so that waiting for a key can be
    /// cancelled through a token.
    /// </summary>
    private readonly AsyncLockWithKey _getOrCreateUserLock = new(useCancellationToken: true);

    public UserService(
        IUserDatabase userDatabase,
        ServerRoleDatabase serverRoleDatabase,
        TeamDatabase teamDatabase,
        LeaveService leaveService,
        LeaveTypeDatabase leaveTypeDatabase,
        IWindowsUserFinder windowsUserFinder,
        ITimelineService timelineService,
        PasswordHasher passwordHasher,
        ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
        GlobalAppSettings globalAppSettings,
        ILogger<UserService> logger,
        TokenGenerator tokenGenerator,
        IUserContextScopeFactory userContextScopeFactory,
        IMultitenancySettings multitenancySettings,
        NotificationService notificationService,
        IServiceProvider serviceProvider,
        TagCombinationListDatabase tagCombinationListDatabase,
        AnnualLeaveDatabase annualLeaveDatabase,
        AssignmentUpdaterFactory assignmentUpdaterFactory,
        TimeProvider timeProvider
    )
    {
        _userDatabase = userDatabase;
        _serverRoleDatabase = serverRoleDatabase;
        _teamDatabase = teamDatabase;
        _leaveService = leaveService;
        _leaveTypeDatabase = leaveTypeDatabase;
        _windowsUserFinder = windowsUserFinder;
        _timelineService = timelineService;
        _passwordHasher = passwordHasher;
        _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
        _globalAppSettings = globalAppSettings;
        _logger = logger;
        _tokenGenerator = tokenGenerator;
        _userContextScopeFactory = userContextScopeFactory;
        _multitenancySettings = multitenancySettings;
        _notificationService = notificationService;
        _tagCombinationListDatabase = tagCombinationListDatabase;
        _annualLeaveDatabase = annualLeaveDatabase;
        _assignmentUpdaterFactory = assignmentUpdaterFactory;
        _timeProvider = timeProvider;
        // Resolved from the service provider rather than taken as a parameter; GetRequiredService
        // throws if no LicenseInfoProvider is registered, so construction fails in that case.
        _licenseReader = serviceProvider.GetRequiredService<LicenseInfoProvider>();
    }

    /// <summary>
    /// Always true for this implementation.
    /// </summary>
    public bool CanEditUsers { get; } = true;

    /// <summary>
    /// Runs the same cleanup as the deleted-user sweep, so the user's dependent records go first
    /// and the user row goes last.
    /// </summary>
    public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
    {
        await DeleteUserOwnedObjects(userId, cancellationToken);
    }

    /// <summary>
    /// Because foreign keys on all tables referencing CyveTor user are 'on delete no action' so we need to clean up unreferenced objects related to a user manually.
    /// </summary>
    public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
    {
        // This lookup passes a default token, so cancellation is only honoured from the next call
        // onward.
        var referencedUserIds = await _userDatabase.GetAllReferencedUserIdsAsync(cancellationToken: default);
        // Nulls are dropped here, which is what makes the later u!.Value calls on this sequence
        // sound.
        var undeletedUserIds = referencedUserIds.Where(u => u is not null);
        var deletedUserIds = (await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken))
            .Where(u => u.Deleted).Select(u => (int?)u.UserId);
        // Id 0 is always added to the candidates, so it is cleaned up like a deleted user unless
        // it appears among the referenced ids.
        deletedUserIds = deletedUserIds.Append(0);
        // If a deleted user is in the undeleted list, just ignore him since he was probably changed to undeleted meanwhile cleaning was running.
        var deletedIdsExceptUndeleted = deletedUserIds
            .Select(u => u!.Value)
            .Except(undeletedUserIds.Select(u => u!.Value));

        // Except also removes duplicates. Example: deleted users 5 and 7, referenced ids {7, null}
        // gives candidates {5, 7, 0} minus {7}, so 5 and 0 are cleaned. Ids are processed one at a
        // time, and cancellation is checked only between them, so a cancelled sweep leaves every
        // id it started fully handled.
        foreach (int userId in deletedIdsExceptUndeleted)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await DeleteUserOwnedObjects(userId, cancellationToken);
        }
    }

    /// <summary>
    /// Cancellation is checked only between users; the per-user lookup and rename run without a
    /// token.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        foreach (var user in users)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await UpdateUserDetailsFromActiveDirectoryAsync(user);
        }
    }

    [SupportedOSPlatform("windows")]
    public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
    {
        // Loads every user once; the grouping and the per-name filtering below all work on this
        // single list.
        var cyveTorUsers = await _userDatabase
            .GetAllUsersAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Groups by exact Username with the default string equality, which is case-sensitive.
        // Example: "anna", "anna", "bob" gives anna:2 and bob:1, so only the two "anna" users are
        // considered.
        var usernamesCount = cyveTorUsers.CountBy(user => user.Username);

        foreach ((string username, int users) in usernamesCount)
        {
            if (users <= 1)
            {
                continue;
            }

            // Selects every user with the duplicated name, including the first one, so no user in
            // the group keeps the old name by default.
            var usersForRename = cyveTorUsers
               .Where(user => user.Username == username);

            foreach (var user in usersForRename)
            {
                // Users without a Windows account are skipped, so a group can still hold
                // duplicates after this method runs.
                if (user.WindowsUser is not { } windowsUser)
                {
                    continue;
                }

                // Because ?? binds more loosely than +, the new name is the effective name when
                // one is set, and otherwise the username followed by the Windows domain.
                await _userDatabase
                    .RenameAsync(user.Id, user.EffectiveName ?? user.Username + windowsUser.Domain, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Renames the user to the Active Directory full name only when exactly one account matches the
    /// SAM account name; zero or several matches log a warning and leave the user unchanged.
    /// </summary>
    private async Task UpdateUserDetailsFromActiveDirectoryAsync(ServerUser user)
    {
        var windowsUsers = _windowsUserFinder!.FindUsersWithSamAccountName(user.Username);

        if (windowsUsers.Count == 0)
        {
            _logger.LogWarning("Can't update details of user {Name} - because user is not present in Active Directory.", user.Username);
            return;
        }

        if (windowsUsers.Count > 1)
        {
            var allPathsAsString = String.Join(", ", windowsUsers.Select(se => se.DistinguishedName));
            _logger.LogWarning("Can't update details of user {Name} - because username is present in Active Directory more times: {Count} times in path {Path}.", user.Username, windowsUsers.Count, allPathsAsString);
            return;
        }

        var adUser = windowsUsers.First()!;

        // Compared with the current culture and ignoring case, so "jane doe" against "Jane Doe"
        // causes no rename.
        if (!String.Equals(adUser.FullName, user.EffectiveName, StringComparison.CurrentCultureIgnoreCase))
        {
            var nameToUseInCyveTor = adUser.FullName;
            await _userDatabase.RenameAsync(user.Id, nameToUseInCyveTor, cancellationToken: default);
        }
    }

    /// <summary>
    /// If any step throws, the ones before it have already taken effect and the user row is still
    /// present.
    /// </summary>
    private async Task DeleteUserOwnedObjects(int userId, CancellationToken cancellationToken)
    {
        // The organization id is passed as null here.
        await _timelineService.DeleteAsync(new(userId, organizationId: null), cancellationToken);
        await _leaveService.DeleteAllForUserAsync(userId, cancellationToken);
        await _leaveTypeDatabase.DeleteLeaveTypesOfUserAsync(userId, cancellationToken);
        await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(userId, cancellationToken);
        await _notificationService.DeleteAllForUser(userId, cancellationToken);
        await _tagCombinationListDatabase.DeleteForUserAsync(userId, cancellationToken);
        await _annualLeaveDatabase.DeleteForUserAsync(userId, cancellationToken);
        // The live updater must be disposed before the primary team is cleared and the
        // user row is deleted. DeleteUserAsync runs last because the referencing tables use 'on
        // delete no action', so the row can only go once everything pointing at it is gone.
        using var liveUpdater = _assignmentUpdaterFactory.CreateLive(createdByUserId: userId);
        // Assignments are removed through the live updater created for this user, which is
        // disposed before the primary team is cleared.
        await _timelineService.DeleteCyveTorWebsAssignmentsForUserAsync(userId, liveUpdater, cancellationToken);
        await liveUpdater.DisposeAsync();
        // The primary team reference on the user row is cleared before the row itself is deleted.
        await _userDatabase.SetPrimaryTeamAsync(userId, primaryTeamId: null, cancellationToken: cancellationToken);
        await _userDatabase.DeleteAsync(userId, cancellationToken);
    }

    #region Fields

    private readonly IUserDatabase _userDatabase;
    private readonly ServerRoleDatabase _serverRoleDatabase;
    private readonly TeamDatabase _teamDatabase;
    private readonly LeaveService _leaveService;
    private readonly LeaveTypeDatabase _leaveTypeDatabase;
    /// <summary>
    /// Called only from the Windows-only methods in this class.
    /// </summary>
    private readonly IWindowsUserFinder _windowsUserFinder;
    private readonly ITimelineService _timelineService;
    private readonly PasswordHasher _passwordHasher;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ILogger<UserService> _logger;
    private readonly TokenGenerator _tokenGenerator;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly NotificationService _notificationService;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase;
    private readonly AnnualLeaveDatabase _annualLeaveDatabase;
    private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Set in the constructor from the service provider, unlike the other fields, which take
    /// constructor arguments directly.
    /// </summary>
    private readonly LicenseInfoProvider _licenseReader;
    #endregion
}
