namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// Published after a team is stored.
/// </summary>
public record TeamSaved(Team Team);
