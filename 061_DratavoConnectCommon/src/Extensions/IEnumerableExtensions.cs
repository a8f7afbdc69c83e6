using System.Linq.Expressions;

namespace Dratavo.Connect.Common.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Any() may pull the first element of a lazy sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
            => list == null || !list.Any();

        public static List<List<TIn>> SplitByPredicates<TIn>(
            this IEnumerable<TIn> collection,
            params Expression<Func<TIn, bool>>[] predicates) =>
            SplitByPredicatesAndTransform(
                collection,
                transform: x => x,
                predicates: predicates);

        /// <summary>
        /// Returns one list per predicate, in predicate order. An item matching several predicates
        /// is added to each of those lists, and an item matching none is dropped. With no
        /// predicates the result is an empty list.
        /// </summary>
        public static List<List<TOut>> SplitByPredicatesAndTransform<TIn, TOut>(
            this IEnumerable<TIn> collection,
            Expression<Func<TIn, TOut>> transform,
            params Expression<Func<TIn, bool>>[] predicates)
        {
            var results = Enumerable.Range(1, predicates.Length)
                .Select(_ => new List<TOut>())
                .ToList();

            foreach (var obj in collection)
            {
                for (var i = 0; i < predicates.Length; i++)
                {
                    if (predicates[i].Compile().Invoke(obj))
                    {
                        var transformedObj = transform.Compile().Invoke(obj);
                        results[i].Add(transformedObj);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Apply where only if the bool value passed is true
        /// </summary>
        public static IEnumerable<T> ConditionalWhere<T>(
            this IEnumerable<T> source, bool applyIf, Func<T, bool> predicate)
            => applyIf ? source?.Where(predicate) : source;

        /// <summary>
        /// Keeps the predicate as an expression so the query provider can translate it.
        /// </summary>
        public static IQueryable<T> ConditionalWhere<T>(
            this IQueryable<T> source, bool applyIf, Expression<Func<T, bool>> predicate)
            => applyIf ? source?.Where(predicate) : source;

        /// <summary>
        /// Use this to console log arrays and other collections.
        /// This is functional but should NOT be used in production code.
        /// Use it ONLY for debugging purposes.
        /// </summary>
        public static string ToCommaSeparated<T>(this IEnumerable<T> items) => string.Join(",", items);

        /// <summary>
        /// True when some item occurs more than once.
        /// </summary>
        public static bool HasDuplicates<T>(this IEnumerable<T> items)
        {
            var seen = new HashSet<T>();
            return items.Any(x => !seen.Add(x));
        }

        /// <summary>
        /// True when both hold the same distinct items, in any order.
        /// </summary>
        public static bool CollectionsEquivalent<T>(this IEnumerable<T> first, IEnumerable<T> second)
            => first.ToHashSet().SetEquals(second);
    }
}
