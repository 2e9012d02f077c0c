using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Profiling;

public static class Profiler
{
    /// <summary>
    /// Times a task as an activity, from now until it is disposed.
    /// </summary>
    public static IDisposable Task(string name, object? data = null) => new Activity(name).AddTag("data", data).Start();
}
