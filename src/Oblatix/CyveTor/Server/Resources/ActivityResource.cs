namespace Oblatix.CyveTor.Server.Resources;

public class ActivityResource
{
    public DateTime StartTime { get; init; }

    public DateTime EndTime { get; init; }

    public string? TextData { get; init; }

    public string? DisplayName { get; init; }

    public string? GroupId { get; init; }

    public string? GroupListId { get; init; }

    public bool IsActive { get; init; }
}
