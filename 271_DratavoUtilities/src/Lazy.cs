using System;

namespace Dratavo.Utilities
{
    /// <summary>
    /// Creates <see cref="System.Lazy{T}" /> instances with the value type inferred from the factory.
    /// </summary>
    public static class Lazy
    {
        /// <summary>
        /// Creates a thread-safe lazy value produced by <paramref name="valueFactory" /> on first use.
        /// </summary>
        public static Lazy<T> Create<T>(Func<T> valueFactory)
        {
            return new Lazy<T>(valueFactory ?? throw new ArgumentNullException(nameof(valueFactory)));
        }
    }
}
