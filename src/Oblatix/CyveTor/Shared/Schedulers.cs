using System.Reactive.Concurrency;

namespace Oblatix.CyveTor.Shared;

public static class Schedulers
{
    public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
