/*
 * LockAsync registers the caller in the key's entry, a semaphore with a count of users, while
 * holding the dictionary lock, then waits on that semaphore outside it. Disposing the returned
 * object releases the semaphore and calls Leave, which lowers the count and removes the entry when
 * the last user goes.
 */
namespace Oblatix.CyveTor.Shared.AsyncHelpers;

/// <summary>
/// One lock for each key: callers with the same key wait for each other, others do not.
/// </summary>
public class AsyncLockWithKey
{
    private readonly bool _useCancellationToken;
    /// <summary>
    /// Users counts callers holding or waiting on a key; the entry is removed at zero, so keys no
    /// longer in use do not pile up.
    /// </summary>
    private readonly Dictionary<string, (SemaphoreSlim Semaphore, int Users)> _locks = new();

    public AsyncLockWithKey(bool useCancellationToken)
    {
        _useCancellationToken = useCancellationToken;
    }

    public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken)
    {
        SemaphoreSlim semaphore;
        lock (_locks)
        {
            if (!_locks.TryGetValue(key, out var entry))
            {
                entry = (new SemaphoreSlim(1, 1), 0);
            }

            // Counted before waiting so the holder's Leave cannot remove the entry: A holds "x"
            // (Users 1), B arrives (2), A leaves (1), and B still gets the same semaphore instead
            // of a new one.
            _locks[key] = (entry.Semaphore, entry.Users + 1);
            semaphore = entry.Semaphore;
        }

        try
        {
            // Built with useCancellationToken false, a waiter cannot be cancelled and waits until
            // the lock is free.
            await semaphore.WaitAsync(_useCancellationToken ? cancellationToken : CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // A cancelled wait gives back its count, as it will never release the semaphore.
            Leave(key);
            throw;
        }

        return new Releaser(() =>
        {
            semaphore.Release();
            Leave(key);
        });
    }

    private void Leave(string key)
    {
        lock (_locks)
        {
            var entry = _locks[key];
            if (entry.Users == 1)
            {
                _locks.Remove(key);
            }
            else
            {
                _locks[key] = (entry.Semaphore, entry.Users - 1);
            }
        }
    }

    private sealed class Releaser(Action release) : IDisposable
    {
        private Action? _release = release;

        /// <summary>
        /// Disposing twice releases the lock only once.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
    }
}
