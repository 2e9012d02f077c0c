namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// The log of code that has no logger of its own: the console.
/// </summary>
public static class ApplicationLog
{
    public static void WriteInfo(string message) => Console.WriteLine(message);

    public static void WriteError(Exception exception) => Console.Error.WriteLine(exception);
}
