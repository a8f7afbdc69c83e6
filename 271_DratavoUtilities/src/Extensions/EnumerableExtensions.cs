using System;
using System.Collections.Generic;

namespace Dratavo.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items' text joined with the separator, as string.Join gives it.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

        /// <summary>
        /// Runs the action on each item in turn.
        /// </summary>
        public static void DoForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
