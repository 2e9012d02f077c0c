using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public class PrimaryTeamUpdater
{
    private readonly IUserDatabase _userDatabase;
    private readonly TeamDatabase _teamDatabase;

    public PrimaryTeamUpdater(IUserDatabase userDatabase, TeamDatabase teamDatabase)
    {
        _userDatabase = userDatabase;
        _teamDatabase = teamDatabase;
    }

    /// <summary>
    /// Keeps a user's primary team while it qualifies, else gives the qualifying team with the lowest
    /// id, or none. Only users whose primary team changes are saved.
    /// </summary>
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var teams = (await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).OrderBy(a => a.Id).ToArray();
        foreach (var user in await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            var qualifying = teams.Where(a => a.CanBePrimaryTeamForUser(user.UserId)).Select(a => (int?)a.Id).ToArray();
            var primaryTeamId = qualifying.Contains(user.PrimaryTeamId) ? user.PrimaryTeamId : qualifying.FirstOrDefault();
            if (primaryTeamId != user.PrimaryTeamId)
            {
                await _userDatabase.SaveAsync(user.SetPrimaryTeamId(primaryTeamId), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
