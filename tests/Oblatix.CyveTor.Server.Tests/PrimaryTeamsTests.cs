/*
 * Checks how users' primary teams follow team membership. A background run some seconds after
 * start, and a run about one second after each team save, set each user's primary team. Stopping
 * the host ends both. Test data assumes the n-th user saved gets id n, and results are read back
 * in the same order and polled until they match or a deadline passes. The last test covers the
 * GroupByPrimaryTeam extension on its own.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Oblatix.CyveTor.Server.PrimaryTeams;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Tests;

public class PrimaryTeamsTests
{
    /// <summary>
    /// Saves one user per given value, named u1, u2 and so on; a null value means no primary team.
    /// </summary>
    private static async Task SaveUsersAsync(ServerFactory factory, params int?[] primaryTeamIds)
    {
        var users = factory.Services.GetRequiredService<IUserDatabase>();
        foreach (var (primaryTeamId, i) in primaryTeamIds.Select((a, i) => (a, i)))
        {
            await users.SaveAsync(ServerUser.CreateNew("CyveTor", $"u{i + 1}", $"u{i + 1}", null, null, primaryTeamId: primaryTeamId), default);
        }
    }

    private static Task<int?[]> PrimaryTeamsAsync(ServerFactory factory) => PrimaryTeamsAsync(factory.Services.GetRequiredService<IUserDatabase>());

    /// <summary>
    /// One entry per user, in the order the store returns them.
    /// </summary>
    private static async Task<int?[]> PrimaryTeamsAsync(IUserDatabase users) =>
        (await users.GetAllUsersAsync(default)).Select(a => a.PrimaryTeamId).ToArray();

    /// <summary>
    /// Polls until the users' primary teams are as expected or the deadline passes.
    /// </summary>
    private static async Task ExpectAsync(ServerFactory factory, TimeSpan deadline, params int?[] expected)
    {
        // Polls every 100 ms. Once the deadline passes, the final assertion reports whatever state
        // was reached.
        var watch = Stopwatch.StartNew();
        while (!(await PrimaryTeamsAsync(factory)).SequenceEqual(expected) && watch.Elapsed < deadline)
        {
            await Task.Delay(100);
        }

        Assert.Equal(expected, await PrimaryTeamsAsync(factory));
    }

    [Fact]
    public async Task AtStartEveryUserGetsAQualifyingPrimaryTeam()
    {
        // Started before the server so that the elapsed-time check below covers startup too.
        var started = Stopwatch.StartNew();
        using var factory = new ServerFactory();
        // Teams written straight into the store, so that no save schedules an earlier run.
        var teams = Directory.CreateDirectory(Path.Combine(factory.DataDir, "Documents", "teams")).FullName;
        // Team 1 has users 1 and 5. Team 2 lists user 3 only with an environment id. Team 3 has
        // users 3 and 5.
        File.WriteAllText(Path.Combine(teams, "1.json"), """{"id":1,"members":[{"userId":1},{"userId":5}]}""");
        File.WriteAllText(Path.Combine(teams, "2.json"), """{"id":2,"members":[{"userId":3,"environmentId":7}]}""");
        File.WriteAllText(Path.Combine(teams, "3.json"), """{"id":3,"members":[{"userId":3},{"userId":5}]}""");
        // User 2 is in no team, 3's team no longer qualifies, 4's is gone, 5's still qualifies.
        await SaveUsersAsync(factory, null, null, 2, 9, 3);
        Assert.Equal([null, null, 2, 9, 3], await PrimaryTeamsAsync(factory));

        // User 1 gets team 1 and user 2 stays without a team. User 3 moves from 2 to 3, so a
        // membership with an environment id does not qualify. User 4's team 9 does not exist, so
        // it is cleared. User 5 keeps 3 although also in team 1.
        await ExpectAsync(factory, TimeSpan.FromSeconds(25), 1, null, 3, null, 3);
        // The start-up run comes no sooner than nine seconds after the factory is created.
        Assert.InRange(started.Elapsed, TimeSpan.FromSeconds(9), TimeSpan.FromSeconds(25));
    }

    [Fact]
    public async Task SavingATeamUpdatesPrimaryTeamsOneSecondLater()
    {
        using var factory = new ServerFactory();
        var teams = factory.Services.GetRequiredService<TeamDatabase>();
        await SaveUsersAsync(factory, null, null);
        var team = new Team { Id = 1, Members = [new TeamMember(1), new TeamMember(2)] };
        var saved = Stopwatch.StartNew();
        await teams.SaveAsync(team, default);
        // Right after the save nothing has changed yet; the run is scheduled for later.
        Assert.Equal([null, null], await PrimaryTeamsAsync(factory));
        await ExpectAsync(factory, TimeSpan.FromSeconds(5), 1, 1);
        // The lower bound of 0.9 seconds shows the run waited about a second rather than running
        // at once.
        Assert.InRange(saved.Elapsed, TimeSpan.FromSeconds(0.9), TimeSpan.FromSeconds(6));

        // Removing user 2 clears that user's primary team while user 1 keeps team 1.
        await teams.SaveAsync(team.RemoveMember(2), default);
        await ExpectAsync(factory, TimeSpan.FromSeconds(5), 1, null);
    }

    [Fact]
    public async Task StoppingTheHostCancelsThePendingRunAndIgnoresLaterSaves()
    {
        using var factory = new ServerFactory();
        var teams = factory.Services.GetRequiredService<TeamDatabase>();
        var users = factory.Services.GetRequiredService<IUserDatabase>();
        await SaveUsersAsync(factory, null, null);
        await teams.SaveAsync(new Team { Id = 1, Members = [new TeamMember(1)] }, default);
        // 300 ms is less than the one-second delay, so the first save's run is still pending when
        // the host stops.
        await Task.Delay(300);

        await factory.Services.GetRequiredService<IHost>().StopAsync();
        await teams.SaveAsync(new Team { Id = 2, Members = [new TeamMember(2)] }, default);
        // Waits well past the one-second delay; neither save may have been applied.
        await Task.Delay(2500);
        Assert.Equal([null, null], await PrimaryTeamsAsync(users));
    }

    [Fact]
    public void GroupByPrimaryTeamDropsItemsWithoutAKnownTeam()
    {
        var team1 = new Team { Id = 1 };
        var team2 = new Team { Id = 2 };
        // Users 1 to 5 get primary team ids 1, 2, null, 9 and 1.
        var users = new int?[] { 1, 2, null, 9, 1 }.Select((a, i) => new ServerUser { UserId = i + 1, PrimaryTeamId = a }).ToArray();
        var teamById = new Dictionary<int, Team> { [1] = team1, [2] = team2 };

        // Users with no team or an unknown one (9) are dropped, groups follow the order in which
        // teams first appear, and users 1 and 5 share a group.
        var byUser = users.GroupByPrimaryTeam(a => a, teamById).Select(a => (a.Key.Id, string.Join(",", a.Select(b => b.UserId))));
        Assert.Equal([(1, "1,5"), (2, "2")], byUser);
        // This overload selects the team itself. The null returned for "b" drops that item, and
        // the other two fall under team 2.
        var byTeam = new[] { "a", "b", "c" }.GroupByPrimaryTeam(a => a == "b" ? null : team2).Select(a => (a.Key.Id, string.Join(",", a)));
        Assert.Equal([(2, "a,c")], byTeam);
    }
}
