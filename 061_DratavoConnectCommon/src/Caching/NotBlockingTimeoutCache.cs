/*
 * Caches one asynchronous result per key for a fixed timeout and shares a load that is still
 * running among all callers of that key, so none of them blocks on it. Get holds the dictionary
 * lock while it refreshes or creates the key's entry and asks it for its task. The entry starts
 * the loader only when it holds no pending or cached result. OnTaskComplete takes the same lock,
 * stamps the completion time and passes the outcome to the shared task. CleanExpired drops entries
 * whose finished value is older than the timeout.
 */
namespace Dratavo.Connect.Common.Caching
{
    public class NotBlockingTimeoutCache<TKey, T>
    {
        private readonly Dictionary<TKey, Entry<T>> _dictionary = new();
        private readonly TimeSpan _timeout;

        public NotBlockingTimeoutCache(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public Task<T> Get(TKey key, Func<TKey, Task<T>> func)
        {
            lock (_dictionary)
            {
                if (_dictionary.ContainsKey(key))
                {
                    // Update discards a finished result that has expired or faulted, so the
                    // GetResult call below starts a new load; a pending load is kept and shared.
                    _dictionary[key].Update();
                }
                else
                {
                    _dictionary[key] = new Entry<T>(_timeout, _dictionary);
                }
                return _dictionary[key].GetResult(key, func);
            }
        }

        public void CleanExpired()
        {
            lock (_dictionary)
            {
                foreach (var entry in _dictionary)
                {
                    if (entry.Value.IsExpired)
                    {
                        _dictionary.Remove(entry.Key);
                    }
                }
            }
        }

        private class Entry<TRes>
        {
            private readonly TimeSpan _timeout;
            /// <summary>
            /// The owning dictionary, used as the lock so completions and cache calls run one at a
            /// time.
            /// </summary>
            private readonly object _hostSync;
            private TaskCompletionSource<TRes>? _completionSource;
            private DateTime? _valueTime;

            public Entry(TimeSpan timeout, object hostSync)
            {
                _timeout = timeout;
                _hostSync = hostSync;
            }

            public Task<TRes> GetResult(TKey key, Func<TKey, Task<TRes>> func)
            {
                if (_completionSource == null)
                {
                    // RunContinuationsAsynchronously keeps callers' continuations from running
                    // inside OnTaskComplete while it holds the lock.
                    _completionSource = new TaskCompletionSource<TRes>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Task.Run(() =>
                             {
                                 try
                                 {
                                     func(key).ContinueWith(OnTaskComplete);
                                 }
                                 catch (Exception e)
                                 {
                                     // Catches exceptions that func throws before it returns a
                                     // task, and faults the shared task with them.
                                     _completionSource.SetException(e);
                                 }
                             });
                }
                return _completionSource.Task;
            }

            private void OnTaskComplete(Task<TRes> completedTask)
            {
                lock (_hostSync)
                {
                    if (_completionSource == null || _completionSource.Task.IsCompleted || !completedTask.IsCompleted)
                    {
                        throw new Exception("Inconsistent state");
                    }
                    _valueTime = DateTime.Now;
                    if (completedTask.Exception != null)
                    {
                        _completionSource.SetException(completedTask.Exception);
                    }
                    else if (completedTask.IsCanceled)
                    {
                        _completionSource.SetCanceled();
                    }
                    else
                    {
                        _completionSource.SetResult(completedTask.Result);
                    }
                }
            }

            public void Update()
            {
                // Example: with a 5 minute timeout and a value stored at 10:00, a call at 10:06
                // clears the entry and a call at 10:04 keeps it.
                if (_completionSource is { Task.IsCompleted: true } && (_valueTime + _timeout < DateTime.Now || _completionSource.Task.IsFaulted))
                {
                    _completionSource = null;
                    _valueTime = null;
                }
            }

            /// <summary>
            /// False while a load is pending, because _valueTime stays null until completion.
            /// </summary>
            public bool IsExpired => _valueTime != null && _valueTime + _timeout < DateTime.Now;
        }
    }
}
