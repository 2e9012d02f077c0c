namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class Clock
{
    public static SystemClock System { get; } = new();
}

public class SystemClock
{
    public DateTime DateTimeNow() => DateTime.Now;
}
