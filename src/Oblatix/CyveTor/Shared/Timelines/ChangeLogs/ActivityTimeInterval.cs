namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

public sealed record ActivityTimeInterval
{
    private ActivityTimeInterval(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    public DateTime Start { get; }

    public DateTime End { get; }

    /// <summary>
    /// Returns null unless the start is before the end.
    /// </summary>
    public static ActivityTimeInterval? CreateValidOrNull(DateTime start, DateTime end)
    {
        return start < end ? new ActivityTimeInterval(start, end) : null;
    }

    /// <summary>
    /// The interval as an activity value, under the key "timeInterval".
    /// </summary>
    public KeyValuePair<string, object> CreateFieldValue()
    {
        return new KeyValuePair<string, object>("timeInterval", this);
    }
}
