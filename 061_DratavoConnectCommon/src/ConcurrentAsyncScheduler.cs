namespace Dratavo.Connect.Common;

public static class ConcurrentAsyncScheduler
{
    /// <summary>
    /// Bodies given the same key run one at a time, in a critical section per key; bodies with
    /// different keys run concurrently.
    /// </summary>
    public static IConcurrentAsyncScheduler<TKey, TRes> CreateWithCriticalSection<TKey, TRes>()
    {
        return new CriticalSectionScheduler<TKey, TRes>();
    }

    private sealed class CriticalSectionScheduler<TKey, TRes> : IConcurrentAsyncScheduler<TKey, TRes>
    {
        // Each key's gate is kept only while some call for that key is waiting or running.
        private readonly Dictionary<TKey, (SemaphoreSlim Gate, int Users)> _gates = new();

        public async Task<TRes> Execute(TKey key, Func<Task<TRes>> body)
        {
            if (body == null)
                throw new ArgumentNullException(nameof(body));

            SemaphoreSlim gate;
            lock (_gates)
            {
                if (!_gates.TryGetValue(key, out var entry))
                    entry = (new SemaphoreSlim(1, 1), 0);
                _gates[key] = (entry.Gate, entry.Users + 1);
                gate = entry.Gate;
            }

            try
            {
                await gate.WaitAsync().ConfigureAwait(false);
                try
                {
                    return await body().ConfigureAwait(false);
                }
                finally
                {
                    gate.Release();
                }
            }
            finally
            {
                lock (_gates)
                {
                    var entry = _gates[key];
                    if (entry.Users == 1)
                    {
                        _gates.Remove(key);
                        entry.Gate.Dispose();
                    }
                    else
                    {
                        _gates[key] = (entry.Gate, entry.Users - 1);
                    }
                }
            }
        }
    }
}
