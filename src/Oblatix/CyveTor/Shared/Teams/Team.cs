namespace Oblatix.CyveTor.Shared.Teams;

public record Team
{
    public int Id { get; init; }

    public string? Name { get; init; }

    public IReadOnlyList<TeamMember> Members { get; init; } = [];

    public Team RemoveMember(int userId) => this with { Members = Members.Where(a => a.UserId != userId).ToArray() };
}

/// <summary>
/// A member of a team, in one environment or (null) in all.
/// </summary>
public record TeamMember(int UserId, int? EnvironmentId = null);
