/*
 * Drives the settings-related UI API over HTTP against a full server. It covers sign-in and user
 * creation, reading and storing the licence, screenshot settings, the tracker setup file, user
 * checks, and which users a caller may see. Clients sign in as "admin", who these tests expect to
 * hold settings rights, or as "bob", who gets Forbidden wherever those rights are needed. Some
 * tests start a second factory with other settings to compare modes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Tests;

public class SettingsControllersTests
{
    /// <summary>
    /// Fails the test unless the status is OK, then parses the whole body. The root may be the JSON
    /// null literal.
    /// </summary>
    private static async Task<JsonElement> GetJsonAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    [Fact]
    public async Task SignInMakesTheUserOnceAndNoCredentialsAreRefused()
    {
        using var factory = new ServerFactory();
        // A client with no Authorization header is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().GetAsync("ui-api/license")).StatusCode);

        var admin = factory.CreateClient("admin");
        await GetJsonAsync(admin, "ui-api/license");
        // Two requests as the same user still leave a single stored user, so sign-in creates the
        // user only once.
        await GetJsonAsync(admin, "ui-api/license");

        var user = Assert.Single(await factory.Services.GetRequiredService<IUserDatabase>().GetAsync(UserDatabaseQuery.All, default));
        // Sign-in stores the user with type "CyveTor" and uses the username for both key and name.
        Assert.Equal(("CyveTor", "admin", "admin"), (user.UserType, user.UserKey, user.Username));
    }

    [Fact]
    public async Task AdministratorReadsStoresAndChecksTheLicence()
    {
        using var factory = new ServerFactory();
        var admin = factory.CreateClient("admin");
        // With no licence stored, the endpoint returns JSON null.
        Assert.Equal(JsonValueKind.Null, (await GetJsonAsync(admin, "ui-api/license")).ValueKind);

        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "trial" })).StatusCode);
        Assert.Equal("trial", (await GetJsonAsync(admin, "ui-api/license")).GetProperty("licenseType").GetString());

        var settingsFile = Path.Combine(factory.DataDir, "Settings", "Global.json");
        var stored = File.ReadAllText(settingsFile);
        // A licence key is refused with a server error, and an unknown type returns OK. The file
        // compared below shows that neither changed what was stored.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "license", licenseName = "host", licenseKey = "key" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("ui-api/license", new { licenseType = "other" })).StatusCode);
        Assert.Equal(stored, File.ReadAllText(settingsFile));

        // Checking a name and key stores nothing; this pair gives the error message "Invalid".
        var check = await GetJsonAsync(admin, "ui-api/license/check?licenseName=%20host%20&licenseKey=key");
        Assert.Equal("Invalid", check.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task UserWithoutEditSettingsSeesNoLicenceAndCannotStoreOne()
    {
        using var factory = new ServerFactory();
        await factory.CreateClient("admin").PostAsJsonAsync("ui-api/license", new { licenseType = "trial" });
        var bob = factory.CreateClient("bob");

        // Without settings rights, the caller sees null even though a trial is stored, and the
        // check returns a null error message.
        Assert.Equal(JsonValueKind.Null, (await GetJsonAsync(bob, "ui-api/license")).ValueKind);
        Assert.Equal(JsonValueKind.Null, (await GetJsonAsync(bob, "ui-api/license/check?licenseName=a&licenseKey=b")).GetProperty("errorMessage").ValueKind);
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsJsonAsync("ui-api/license", new { licenseType = "trial" })).StatusCode);
    }

    [Fact]
    public async Task ScreenshotsSettingsAreSavedAndRead()
    {
        using var factory = new ServerFactory();
        var admin = factory.CreateClient("admin");
        // With isPathDefault false, the path is stored as the directory and daysLimitValue is
        // stored as keepDays.
        await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/srv/shots&isPathDefault=false&daysLimitValue=30", null);
        var settings = await GetJsonAsync(admin, "ui-api/screenshotsSettings");
        Assert.Equal((true, "/srv/shots", 30), (settings.GetProperty("enabled").GetBoolean(), settings.GetProperty("dir").GetString(), settings.GetProperty("keepDays").GetInt32()));

        await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/srv/shots&isPathDefault=true&daysLimitValue=30", null);
        // With isPathDefault true, the stored directory is dropped and read back as null.
        Assert.Equal(JsonValueKind.Null, (await GetJsonAsync(admin, "ui-api/screenshotsSettings")).GetProperty("dir").ValueKind);

        // Only the enabled flag is sent here, and it reads back false.
        await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null);
        Assert.False((await GetJsonAsync(admin, "ui-api/screenshotsSettings")).GetProperty("enabled").GetBoolean());

        var bob = factory.CreateClient("bob");
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("ui-api/screenshotsSettings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true", null)).StatusCode);
    }

    [Fact]
    public async Task ScreenshotsSettingsUnderOpenIdConnectShowOnlyEnabledAndDoNotChange()
    {
        // Configuration turns screenshots on and keeps five days.
        using var factory = new ServerFactory(null, ("Settings:authenticationType", "OpenIdConnect"), ("Settings:screenshots:enabled", "true"), ("Settings:screenshots:keepDays", "5"));
        var admin = factory.CreateClient("admin");
        await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null);
        var settings = await GetJsonAsync(admin, "ui-api/screenshotsSettings");
        // The request to disable is ignored in this mode, and keepDays is returned as null despite
        // the configured value.
        Assert.True(settings.GetProperty("enabled").GetBoolean());
        Assert.Equal(JsonValueKind.Null, settings.GetProperty("keepDays").ValueKind);
    }

    [Fact]
    public async Task SetupFileIsReadValidatedAndDownloaded()
    {
        using var factory = new ServerFactory(null, ("Settings:deployment:server:url", "https://tracker.example.org"));
        var admin = factory.CreateClient("admin");
        Assert.Equal("https://tracker.example.org", (await GetJsonAsync(admin, "ui-api/setup")).GetProperty("server").GetProperty("url").GetString());

        var download = await admin.PostAsync("ui-api/setup", null);
        // The download is named CyveTorTrackerSettings.json, and its top-level _override property
        // is "forbid".
        Assert.Equal("CyveTorTrackerSettings.json", download.Content.Headers.ContentDisposition?.FileName);
        Assert.Equal("forbid", JsonDocument.Parse(await download.Content.ReadAsStringAsync()).RootElement.GetProperty("_override").GetString());

        var bob = factory.CreateClient("bob");
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await bob.PostAsync("ui-api/setup", null)).StatusCode);

        using var invalid = new ServerFactory(null, ("Settings:deployment:server:url", "not a url"));
        // A configured URL that does not parse gives BadRequest when the setup is read.
        Assert.Equal(HttpStatusCode.BadRequest, (await invalid.CreateClient("admin").GetAsync("ui-api/setup")).StatusCode);
        using var blank = new ServerFactory();
        var defaults = JsonDocument.Parse(await (await blank.CreateClient("admin").PostAsync("ui-api/setup", null)).Content.ReadAsStringAsync()).RootElement;
        // With no URL configured, the downloaded file falls back to the localhost default.
        Assert.Equal("http://localhost", defaults.GetProperty("server").GetProperty("url").GetString());
    }

    [Fact]
    public async Task CheckUserTellsValidLockedAndInvalid()
    {
        using var factory = new ServerFactory();
        var admin = factory.CreateClient("admin");
        // A user given a lock secret is the one reported as locked below.
        await factory.Services.GetRequiredService<UserService>().CreateUserAsync(new CyveTorUser("locked@example.org", lockSecret: "secret"), default);

        async Task<string?> CheckAsync(HttpClient client, string name) => (await GetJsonAsync(client, "ui-api/setup/checkUser?clientUsername=" + Uri.EscapeDataString(name))).GetString();
        // "Admin" matches the signed-in "admin", so the name lookup ignores case.
        Assert.Equal("Valid", await CheckAsync(admin, "Admin"));
        Assert.Equal("Locked", await CheckAsync(admin, "locked@example.org"));
        Assert.Equal("Invalid", await CheckAsync(admin, "nobody"));
        // An empty name is reported as invalid rather than refused.
        Assert.Equal("Invalid", await CheckAsync(admin, ""));
        Assert.Equal(HttpStatusCode.Forbidden, (await factory.CreateClient("bob").GetAsync("ui-api/setup/checkUser?clientUsername=admin")).StatusCode);

        using var windows = new ServerFactory(null, ("Settings:authenticationType", "Windows"));
        // Under Windows authentication, a domain name that cannot be checked is reported as
        // invalid, and the failure is logged with the name.
        Assert.Equal("Invalid", await CheckAsync(windows.CreateClient("admin"), @"DOMAIN\name"));
        Assert.Contains(windows.Logs, a => a.StartsWith(@"Error checking user DOMAIN\name"));
    }

    [Fact]
    public async Task VisibleUsersFollowViewUsersTeamsAndMultitenancy()
    {
        using var factory = new ServerFactory();
        var users = factory.Services.GetRequiredService<IUserDatabase>();
        var me = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "me", "me", null, null), default);
        var mate = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "mate", "mate", null, null), default);
        var other = await users.SaveAsync(ServerUser.CreateNew("CyveTor", "other", "other", null, null), default);
        await factory.Services.GetRequiredService<TeamDatabase>().SaveAsync(new Team { Id = 1, Members = [new TeamMember(me.UserId), new TeamMember(mate.UserId)] }, default);
        int[] all = [me.UserId, mate.UserId, other.UserId];

        async Task<int[]> VisibleAsync(ServerFactory server, AuthorizationToken token, int[] ids)
        {
            // Opens a user context as "me" with the given token. The checker reads the caller from
            // this scope, which ends when the function returns.
            using var scope = server.Services.GetRequiredService<IUserContextScopeFactory>().Create(new UserContext(me, token, SettingsScopes.User(me.UserId)));
            return (await server.Services.GetRequiredService<VisibleUsersChecker>().GetUsersVisibleToCurrentUserAsync(ids)).Select(a => a.UserId).ToArray();
        }

        // With ViewUsers, every id is visible in the order given.
        Assert.Equal(all, await VisibleAsync(factory, new AuthorizationToken([Operation.ViewUsers]), all));
        // Without a token, only the caller and the caller's team mate are visible.
        Assert.Equal([me.UserId, mate.UserId], await VisibleAsync(factory, AuthorizationToken.NotSet, all));
        Assert.Empty(await VisibleAsync(factory, new AuthorizationToken([Operation.ViewUsers]), []));

        // The same data with multitenancy on shows only the caller, even with ViewUsers.
        using var tenant = new ServerFactory(factory.DataDir, ("Settings:multitenancy:enabled", "true"));
        Assert.Equal([me.UserId], await VisibleAsync(tenant, new AuthorizationToken([Operation.ViewUsers]), all));
    }
}
