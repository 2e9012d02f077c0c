using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Teams;

namespace Oblatix.CyveTor.Server.Teams;

public class TeamMembersChecker
{
    private readonly IUserAccessor _userAccessor;
    private readonly TeamDatabase _teamDatabase;

    public TeamMembersChecker(IUserAccessor userAccessor, TeamDatabase teamDatabase)
    {
        _userAccessor = userAccessor;
        _teamDatabase = teamDatabase;
    }

    /// <summary>
    /// A team authorizes its members for one another: these are the other members of the current
    /// user's teams.
    /// </summary>
    public async Task<IEnumerable<TeamMember>> GetOtherTeamMembersCurrentUserIsAuthorizedAsync(Operation operation, CancellationToken cancellationToken)
    {
        var userId = _userAccessor.User.UserId;
        var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return teams.Where(a => a.Members.Any(m => m.UserId == userId)).SelectMany(a => a.Members).Where(a => a.UserId != userId).ToArray();
    }
}
