using System;
using System.Collections.Generic;

namespace Dratavo.Utilities
{
    internal static class DisposableExtensions
    {
        /// <summary>Disposes the object, swallowing any failure of the dispose itself.</summary>
        public static void DisposeSafely(this IDisposable disposable)
        {
            try
            {
                // A null receiver is a no-op. Every exception thrown by Dispose is swallowed.
                disposable?.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>Compares objects by a key taken from each.</summary>
    public sealed class KeyedEqualityComparer<T, TKey> : IEqualityComparer<T>
    {
        private readonly Func<T, TKey> _keySelector;

        public KeyedEqualityComparer(Func<T, TKey> keySelector)
        {
            _keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
        }

        /// <summary>
        /// Two null keys count as equal.
        /// </summary>
        public bool Equals(T x, T y) => EqualityComparer<TKey>.Default.Equals(_keySelector(x), _keySelector(y));

        /// <summary>
        /// A null key hashes to 0, consistent with Equals treating null keys as equal.
        /// </summary>
        public int GetHashCode(T obj) => _keySelector(obj)?.GetHashCode() ?? 0;
    }
}

namespace Dratavo.Utilities.Extensions
{
    internal static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
