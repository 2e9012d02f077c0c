/*
 * Tests UserService through a ServerFactory whose services each test resolves with Get, then
 * compares what the service returns with what IUserDatabase, DocumentDatabase, GlobalAppSettings
 * and the data directory hold afterwards. Users are made by CreateAsync with the lock secret
 * "lock", which UnlockAsync supplies by default. Stored rereads a user by id, including users
 * marked as deleted, so most assertions compare a returned ServerUser with the persisted record.
 * SeedAsync and ReferencesAsync work as a pair: the first writes per-user documents, team,
 * assignment, role, work time, screenshot and setting entries, and the second lists which of these
 * still point at a given user.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.CyveTorWebPlugin;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Op = Oblatix.CyveTor.Shared.Users.ServerUserOperation;

namespace Oblatix.CyveTor.Server.Tests;

public class UserServiceTests
{
    [Fact]
    public async Task CreatedUserIsLockedWithItsSecretAndArchivedPastTheLicence()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        // These three must be rejected with ArgumentException: one user has no lock secret, one
        // has an empty username, and one has a display name wrapped around the address.
        foreach (var bad in new[] { new CyveTorUser("ann@x.org"), new CyveTorUser("", lockSecret: "s"), new CyveTorUser("Ann <ann@x.org>", lockSecret: "s") })
            await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(bad, default));

        var ann = await users.CreateUserAsync(new CyveTorUser("Ann@x.org", "Ann", lockSecret: "s"), default);
        // UserKey is the lowercased username, while Username keeps its case. The lock secret is
        // stored encrypted, so Dec is needed to compare it with the plain "s".
        Assert.Equal(("CyveTor", "ann@x.org", "Ann@x.org", "Ann", false, "s"), (ann.UserType, ann.UserKey, ann.Username, ann.DisplayName, ann.Archived, Dec(ann.LockSecret)));
        // The second created user comes back archived, which the test's name puts down to the
        // licence.
        var bob = await CreateAsync(f, "bob@x.org");
        Assert.True(bob.Archived);
        Assert.Equal(new[] { ann, bob }, await Get<IUserDatabase>(f).GetAsync(UserDatabaseQuery.All, default));
    }

    [Fact]
    public async Task UnlockNeedsTheLockSecretAndLockSetsANewOne()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        var ann = await CreateAsync(f, "ann@x.org");
        // A wrong lock secret yields null and leaves the stored record as it was.
        Assert.Null(await UnlockAsync(users, "ann@x.org", "wrong"));
        Assert.Equal(ann, await Stored(f, ann));

        var unlocked = (await UnlockAsync(users, "ann@x.org"))!;
        // A successful unlock clears the lock secret and stores the token and the cookie secret in
        // encrypted form.
        Assert.Equal((unlocked, null, "t", "c"), (await Stored(f, ann), unlocked.LockSecret, Dec(unlocked.Token), Dec(unlocked.CookieSecret)));
        // The stored password differs from the plain text sent.
        Assert.NotEqual("pw", Assert.IsType<string>(unlocked.Password));
        // Locking an unlocked user sets a new lock secret, which is also stored encrypted.
        var locked = (await users.LockUserAsync(new CyveTorUser("ann@x.org", lockSecret: "s2"), default))!;
        Assert.Equal((locked, "s2"), (await Stored(f, ann), Dec(locked.LockSecret)));
    }

    [Fact]
    public async Task PasswordResetNeedsAnUnlockedUserAndTheSecretAndExpiresAfterADay()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        var now = DateTime.Now;
        // Forget sends a reset request with secret "r" and a chosen request date. Reset puts "t"
        // before the password to build the token, so the decrypted token shows which reset ran.
        Task<ServerUser?> Forget(string email, DateTime date) => users.ForgetPasswordAsync(new(email, passwordResetSecret: "r") { PasswordResetDate = date }, default);
        CyveTorUser Reset(string password, string? secret) => new("ann@x.org", password: password, token: "t" + password, cookieSecret: "c", passwordResetSecret: secret);
        var ann = await CreateAsync(f, "ann@x.org");
        await CreateAsync(f, "bob@x.org");
        // A user that is still locked cannot request a password reset.
        Assert.Null(await Forget("ann@x.org", now));
        Assert.Equal(ann, await Stored(f, ann));
        ann = (await UnlockAsync(users, "ann@x.org"))!;
        // The second user is unlocked here so that it can make the unexpired request further down.
        await UnlockAsync(users, "bob@x.org");

        var asked = (await Forget("ann@x.org", now))!;
        Assert.Equal((asked, "r", now), (await Stored(f, ann), Dec(asked.PasswordResetSecret), asked.PasswordResetDate));
        // A wrong reset secret yields null.
        Assert.Null(await users.ResetPasswordAsync(Reset("p2", "wrong"), default));
        var reset = (await users.ResetPasswordAsync(Reset("p2", "r"), default))!;
        // After a successful reset the stored reset secret is cleared.
        Assert.Equal((reset, "tp2", null), (await Stored(f, ann), Dec(reset.Token), reset.PasswordResetSecret));
        // The hard reset needs no reset secret.
        var hard = (await users.ResetPasswordHardAsync(Reset("p3", null), default))!;
        Assert.Equal((hard, "tp3"), (await Stored(f, ann), Dec(hard.Token)));
        Assert.NotEqual(ann.Password, reset.Password);

        // One request is dated a day and five minutes ago and the other a day less five minutes
        // ago. The removal clears only the older one, so the first user's record returns to its
        // state after the hard reset, and the second user keeps its pending request.
        await Forget("ann@x.org", now.AddDays(-1).AddMinutes(-5));
        var bob = (await Forget("bob@x.org", now.AddDays(-1).AddMinutes(5)))!;
        await users.RemoveAllExpiredPasswordResetsAsync(default);
        Assert.Equal((hard, bob), (await Stored(f, ann), await Stored(f, bob)));
    }

    [Fact]
    public async Task EmailMailErrorPrimaryTeamAndDeactivationAreStored()
    {
        using var f = new ServerFactory();
        var (users, db) = (Get<UserService>(f), Get<IUserDatabase>(f));
        await CreateAsync(f, "ann@x.org");
        var ann = (await UnlockAsync(users, "ann@x.org"))!;
        // The Windows user is saved straight to the database, without going through
        // CreateUserAsync.
        var bob = await db.SaveAsync(Windows("bob"), default);
        var carol = await CreateAsync(f, "carol@x.org");

        await users.ChangeUserEmailAsync(ann.UserId, "anna@y.org", default);
        var anna = Assert.Single(await db.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", "anna@y.org"), default));
        // For a CyveTor user, changing the email also changes Username and UserKey and issues a
        // new token and cookie secret; every other field stays.
        Assert.Equal(ann with { Username = "anna@y.org", UserKey = "anna@y.org", Token = anna.Token, CookieSecret = anna.CookieSecret }, anna);
        Assert.NotEqual(ann.Token, anna.Token);
        // For a Windows user only Email changes. The lookup goes by source key "S-1".
        await users.ChangeUserEmailAsync(bob.UserId, "robert@x.org", default);
        Assert.Equal(bob with { Email = "robert@x.org" }, await users.GetAsync(new Source("S-1", null), default));
        await Assert.ThrowsAsync<NotFoundException>(() => users.ChangeUserEmailAsync(99, "x@x.org", default));

        // A mail error belongs to an invited (still locked) CyveTor user only.
        await users.SetMailErrorAsync(carol.UserId, "bounced", default);
        Assert.Equal(carol with { MailError = "bounced" }, await Stored(f, carol));
        // The unlocked CyveTor user and the Windows user both refuse a mail error.
        foreach (var other in new[] { anna, bob })
            await Assert.ThrowsAsync<InvalidOperationException>(() => users.SetMailErrorAsync(other.UserId, "x", default));

        Assert.Equal(await users.SetPrimaryTeamAsync(bob.UserId, 7, default), await Stored(f, bob) with { PrimaryTeamId = 7 });
        Assert.Equal(await users.DeactivateAsync(anna, default), await Stored(f, anna) with { Archived = true });
        // A user marked as deleted comes back deactivated; an unknown user is not found.
        await db.SaveAsync((await Stored(f, carol))!.Delete(), default);
        // Deactivating a user marked as deleted clears Deleted and sets Archived.
        var back = await users.DeactivateAsync(carol, default);
        Assert.Equal((back, false, true), (await Stored(f, carol), back?.Deleted, back?.Archived));
        // Changing only UserKey makes the user unknown, which shows that the lookup goes by key.
        Assert.Null(await users.DeactivateAsync(carol with { UserKey = "nobody@x.org" }, default));
    }

    [Fact]
    public async Task OtherSourcesAreCreatedOnceAndCyveTorUsersMustExist()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        // An unknown Windows source is created from its details. It is not archived here because
        // it is the first user, and Existed is false.
        var created = await users.GetOrCreateUserAsync(new Source("S-1", @"DOM\ann", new("Ann", "ann@x.org")), default);
        var ann = created.ServerUser;
        Assert.Equal(("Windows", "S-1", @"DOM\ann", "Ann", "ann@x.org", false, false), (ann.UserType, ann.UserKey, ann.Username, ann.DisplayName, ann.Email, ann.Archived, created.Existed));

        // A second call with the same key and a new username updates the stored username and
        // reports that the user existed.
        var found = await users.GetOrCreateUserAsync(new Source("S-1", @"DOM\anna"), default);
        Assert.Equal((true, ann with { Username = @"DOM\anna" }), (found.Existed, await Stored(f, ann)));
        // In the batch, the known source returns the stored user, and the new one is created
        // archived.
        var many = await users.GetOrCreateUsersAsync([new Source("S-1", @"DOM\anna"), new Source("S-2", @"DOM\bob")], default);
        Assert.Equal((found.ServerUser, @"DOM\bob", true), (many[0], many[1].Username, many[1].Archived));
        // CyveTor users are never created this way; an unknown one throws UserNotFoundException.
        await Assert.ThrowsAsync<UserNotFoundException>(() => users.GetOrCreateUserAsync(new CyveTorUser("nobody@x.org"), default));
    }

    [Fact]
    public async Task LookupsWhileAnotherUserIsSavedReadWholeRecords()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        await users.GetOrCreateUsersAsync([new Source("S-1", "ann"), new Source("S-2", "bob")], default);
        // One task renames the second user 200 times while three readers keep looking up the first
        // one. None of the readers may get null while the saves run.
        var saving = Task.Run(async () =>
        {
            for (var i = 0; i < 200; i++)
                await users.GetOrCreateUserAsync(new Source("S-2", $"bob{i}"), default);
        });
        await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => Task.Run(async () =>
        {
            while (!saving.IsCompleted)
                Assert.NotNull(await users.GetAsync(new Source("S-1", null), default));
        })).Append(saving));
        // Renaming never adds a record, so two users remain.
        Assert.Equal(2, (await Get<IUserDatabase>(f).GetAsync(UserDatabaseQuery.All, default)).Length);
    }


    [Fact]
    public async Task RemovalLeavesNothingReferringToTheUserAndNoOtherUsersDataTouched()
    {
        using var f = new ServerFactory();
        var users = Get<UserService>(f);
        var (ann, bob) = (await CreateAsync(f, "ann@x.org"), await CreateAsync(f, "bob@x.org"));
        // With ids starting at 1, the users get ids 1, 2 and 3, so their seeded documents are
        // keyed 11, 12 and 13. The third user is marked as deleted before seeding.
        var carol = await Get<IUserDatabase>(f).SaveAsync((await CreateAsync(f, "carol@x.org")).Delete(), default);
        await SeedAsync(f, ann, bob, carol);
        // This leave refers to user id 0, which no user has.
        await Get<DocumentDatabase>(f).SaveAsync("leaves", "10", new Leave(10, 0));
        var bobs = await ReferencesAsync(f, bob);
        // The count of 13 fixes what seeding leaves for one user, so later comparisons can show
        // that this user's data is untouched.
        Assert.Equal(13, bobs.Count);

        await users.Delete(ann.UserId, default);
        // A second delete of the same user is accepted without error.
        await users.Delete(ann.UserId, default);
        await users.RemoveAllDeletedUserReferences(default);
        // Single-tenant mode keeps the leave types and tag combination lists the user made.
        Assert.Equal(["Documents/leaveTypes/11.json", "Documents/tagCombinationLists/11.json"], await ReferencesAsync(f, ann));
        // The user already marked as deleted is cleared in the same way.
        Assert.Equal(["Documents/leaveTypes/13.json", "Documents/tagCombinationLists/13.json"], await ReferencesAsync(f, carol));

        // What user id 0 and the users marked as deleted hold goes; the deleted user's record too.
        var dan = await Get<IUserDatabase>(f).SaveAsync((await CreateAsync(f, "dan@x.org")).Delete(), default);
        await Get<DocumentDatabase>(f).SaveAsync("leaves", "20", new Leave(20, dan.UserId));
        await users.RemoveAllDeletedUserReferencesAsync(default);
        Assert.False(File.Exists(Path.Combine(f.DataDir, "Documents", "leaves", "10.json")));
        // Both leaves are gone, and the deleted user's record itself is removed.
        Assert.Equal((false, null), (File.Exists(Path.Combine(f.DataDir, "Documents", "leaves", "20.json")), await Stored(f, dan)));
        // Removing other users has left the untouched user's references exactly as before.
        Assert.Equal(bobs, await ReferencesAsync(f, bob));

        // The owned objects go; team memberships, custom work time, screenshots and settings stay.
        await users.DeleteAsync(bob.UserId, default);
        // The role entry, the assignment, the timeline and the leave, notification, leave type and
        // tag list documents are all gone.
        Assert.Equal(["Documents/teams/1.json", "work time", "screenshots", "setting x"], await ReferencesAsync(f, bob));
        // A new user never gets the id of a removed one.
        Assert.Equal(dan.UserId + 1, (await CreateAsync(f, "eve@x.org")).UserId);
    }

    [Fact]
    public async Task OperationsFollowUserTypeDeletionAndLicence()
    {
        // The extra pair gives the factory a configuration entry naming a mail host.
        using var f = new ServerFactory(null, ("Settings:emailSettings:host", "mail"));
        var (users, db) = (Get<UserService>(f), Get<IUserDatabase>(f));
        var admin = await CreateAsync(f, "admin@x.org");
        var bob = await CreateAsync(f, "bob@x.org");
        // The third user is marked as deleted, and the Windows user is archived.
        var gone = await db.SaveAsync((await CreateAsync(f, "gone@x.org")).Delete(), default);
        var win = await db.SaveAsync(Windows("win").Archive(), default);
        ServerUser[] all = [admin, bob, gone];
        // These are shared runs of operation names used to build the expected strings.
        var (own, edit, reset) = ("ReadDetails ChangeOwnPassword", "ReadDetails EditDetails EditDisplayName DeleteOrRestore", "ChangePassword ResetPassword ResetPasswordHard");

        // Expected results are listed by user id: the caller itself, then the archived user, then
        // the deleted one.
        Assert.Equal([$"{own} EditDetails EditDisplayName", $"{edit} ChangePassword ChangeUserName UpgradeToWindowsUser ResetPassword ResetPasswordHard",
            $"Deactivate {reset}"], Ops(await users.GetAllowedOperationsAsync(all, admin.UserId)));
        // Asked alone, the archived Windows user allows only ReadDetails and CanResetPasswordHard.
        Assert.Equal([Op.ReadDetails, Op.CanResetPasswordHard], (await users.GetAllowedOperationsAsync(win, admin.UserId)).Order());
        // Both overloads of the check must agree for each case.
        async Task<bool[]> CanAsync(ServerUser user, Op op) => [await users.CheckAllowedOperationsAsync(user, admin.UserId, op), await users.CheckAllowedOperationsAsync(admin.UserId, user, op, default)];
        Assert.Equal(new[] { true, true }, await CanAsync(bob, Op.ChangeUserName));

        // Restoring a deleted user needs room under the licence.
        Assert.Equal(new[] { false, false }, await CanAsync(gone, Op.DeleteOrRestore));
        await users.DeactivateAsync(admin, default);
        Assert.Equal(new[] { true, true }, await CanAsync(gone, Op.DeleteOrRestore));
        // After deactivation the caller loses EditDetails and EditDisplayName, the archived user
        // loses UpgradeToWindowsUser, and the Windows user gets only ReadDetails here.
        Assert.Equal([own, $"{edit} ChangePassword ChangeUserName ResetPassword ResetPasswordHard", $"DeleteOrRestore Deactivate {reset}", "ReadDetails"],
            Ops(await users.GetAllUsersOperationsAsync([.. all, win], admin.UserId, default)));

        // CreateUserSource returns a CyveTorUser that holds the lock secret as given, in plain
        // form.
        Assert.Equal("s", Assert.IsType<CyveTorUser>(users.CreateUserSource("eve@x.org", lockSecret: "s")).LockSecret);
    }

    [Fact]
    public async Task ActiveDirectoryIsNotAskedWithoutWindowsAuthentication()
    {
        using var f = new ServerFactory();
        var bob = await Get<IUserDatabase>(f).SaveAsync(Windows("bob"), default);
        await Get<UserService>(f).UpdateNameFromActiveDirectory(bob with { DisplayName = "Old" }, default);
        // The test's name ties this to Windows authentication being off: the stale display name is
        // not saved and the record is unchanged.
        Assert.Equal(bob, await Stored(f, bob));
    }

    /// <summary>
    /// GetRequiredService throws if the type is not registered.
    /// </summary>
    private static T Get<T>(ServerFactory f) where T : notnull => f.Services.GetRequiredService<T>();

    /// <summary>
    /// Every user made here has the key "S-1", so each test saves at most one.
    /// </summary>
    private static ServerUser Windows(string name) => ServerUser.CreateNew("Windows", "S-1", $@"DOM\{name}", name, $"{name}@x.org");

    /// <summary>
    /// Turns a stored encrypted value back into plain text for comparison.
    /// </summary>
    private static string? Dec(string? secret) => TripleDesCipher.Decrypt(secret!);

    /// <summary>
    /// Builds one string per user, ordered by user id, with operations sorted by enum value and
    /// joined with spaces.
    /// </summary>
    private static string[] Ops(Dictionary<int, IReadOnlySet<Op>> ops) => ops.OrderBy(a => a.Key).Select(a => string.Join(" ", a.Value.Order())).ToArray();

    /// <summary>
    /// The display name is the part of the address before '@'.
    /// </summary>
    private static Task<ServerUser> CreateAsync(ServerFactory f, string email) =>
        Get<UserService>(f).CreateUserAsync(new CyveTorUser(email, email[..email.IndexOf('@')], lockSecret: "lock"), default);

    private static Task<ServerUser?> UnlockAsync(UserService users, string email, string secret = "lock") =>
        users.UnlockUserAsync(new CyveTorUser(email, password: "pw", token: "t", cookieSecret: "c", lockSecret: secret), default);

    /// <summary>
    /// Returns null when no record has this id, deleted ones included.
    /// </summary>
    private static async Task<ServerUser?> Stored(ServerFactory f, ServerUser user) =>
        (await Get<IUserDatabase>(f).GetAsync(UserDatabaseQuery.All.WithUserId(user.UserId) with { IncludeMarkedAsDeleted = true }, default)).SingleOrDefault();

    // Stores for each user what its removal touches; document ids are 10 + user id.
    private static async Task SeedAsync(ServerFactory f, params ServerUser[] users)
    {
        var (docs, settings) = (Get<DocumentDatabase>(f), Get<GlobalAppSettings>(f));
        foreach (var id in users.Select(a => a.UserId))
        {
            // For example, user id 2 gets documents keyed 12 and timeline key "k2".
            var n = 10 + id;
            foreach (var (collection, key, document) in new (string, string, object)[] { ("timelines", $"k{id}", new Timeline { TimelineKey = $"k{id}", Owner = new(id) }),
                ("leaves", $"{n}", new Leave(n, id)), ("annualLeaves", $"{n}", new AnnualLeave(n, id)), ("notifications", $"{n}", new Notification(n, id)),
                ("leaveTypes", $"{n}", new LeaveType(n, id)), ("tagCombinationLists", $"{n}", new TagCombinationList(n, id)) })
                await docs.SaveAsync(collection, key, document);
            // An empty screenshot folder per user id is enough for ReferencesAsync to find it.
            Directory.CreateDirectory(Path.Combine(f.DataDir, "Screenshots", $"{id}"));
            // Writes setting "x" into the user's own settings scope.
            using var scope = await settings.GetUpdaterAsync([SettingsScopes.User(id)], null, default);
            scope.Set("x", 1);
            await scope.CommitAsync(default);
        }

        // All users share team 1, one assignments document, the Administrators role next to
        // "admin" and the global custom work time list.
        await Get<TeamDatabase>(f).SaveAsync(new Team { Id = 1, Members = users.Select(a => new TeamMember(a.UserId)).ToArray() }, default);
        await docs.SaveAsync("cyveTorWebs", "assignments", users.Select(a => new Assignment(a.UserId)).ToList());
        using var global = await settings.GetUpdaterForGlobalScopeAsync(default);
        global.Set("serverRoles", new[] { new RoleModel { RoleId = "1", Name = "Administrators", Users = ["admin", .. users.Select(a => a.Username)] } });
        global.SetWorkTimeCustomWorkTime(users.Select(a => new CustomWorkTime(a.UserId)).ToList());
        await global.CommitAsync(default);
    }

    // What refers to the user: documents holding its id, then its role, work time, screenshots and settings.
    private static async Task<List<string>> ReferencesAsync(ServerFactory f, ServerUser user)
    {
        // Scans every JSON file under Documents for an object, at any depth, whose "userId" equals
        // the id. It returns paths relative to the data directory with forward slashes, sorted.
        var found = Directory.EnumerateFiles(Path.Combine(f.DataDir, "Documents"), "*", SearchOption.AllDirectories)
            .Where(a => Refers(JsonNode.Parse(File.ReadAllText(a)), user.UserId))
            .Select(a => Path.GetRelativePath(f.DataDir, a).Replace('\\', '/')).Order().ToList();
        var settings = Get<GlobalAppSettings>(f);
        // The role counts by username, not by id.
        if (settings.GetSnapshot().Get<RoleModel[]>("serverRoles")!.Any(a => a.Users!.Contains(user.Username)))
            found.Add("role");
        if (settings.GetSnapshot().GetWorkTimeCustomWorkTime().Any(a => a.UserId == user.UserId))
            found.Add("work time");
        if (Directory.Exists(Path.Combine(f.DataDir, "Screenshots", $"{user.UserId}")))
            found.Add("screenshots");
        using var scope = await settings.GetUpdaterAsync([SettingsScopes.User(user.UserId)], null, default);
        // Each root key in the user's settings scope is added as "setting " plus the key.
        return [.. found, .. scope.GetAllRootKeys().Select(a => "setting " + a)];
    }

    /// <summary>
    /// Walks objects and arrays recursively; other node kinds never match.
    /// </summary>
    private static bool Refers(JsonNode? node, int userId) => node switch
    {
        JsonObject o => o.Any(a => (a.Key == "userId" && a.Value?.GetValue<int>() == userId) || Refers(a.Value, userId)),
        JsonArray a => a.Any(b => Refers(b, userId)),
        _ => false,
    };

    /// <summary>
    /// A stub Windows source whose details are fixed at construction; a null username leaves only
    /// the key for lookup.
    /// </summary>
    private sealed class Source(string key, string? username, UserDetails? details = null) : IUserSource
    {
        public string UserType => "Windows";
        public string UserKey => key;
        public string? Username => username;
        public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult(details);
    }
}
