namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

public class Change
{
    public int EntityId { get; init; }
}
