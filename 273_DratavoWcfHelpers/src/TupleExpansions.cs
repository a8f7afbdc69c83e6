/*
 * Detects System.Tuple instances of one to seven items and hands each of their property values to
 * a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.WcfHelpers
{
    internal static class TupleExpansions
    {
        /// <summary>
        /// A generic type's Name omits its arguments, so these are Tuple`1 to Tuple`7 and match
        /// tuples of any item types.
        /// </summary>
        private static readonly List<string> TypeNamesList = new List<string>
        {
            typeof(Tuple<int>).Name,
            typeof(Tuple<int, int>).Name,
            typeof(Tuple<int, int, int>).Name,
            typeof(Tuple<int, int, int, int>).Name,
            typeof(Tuple<int, int, int, int, int>).Name,
            typeof(Tuple<int, int, int, int, int, int>).Name,
            typeof(Tuple<int, int, int, int, int, int, int>).Name
        };

        private const string TupleTypeNameStart = "System.Tuple`";

        internal static void ForEach(object tuple, Action<object> action)
        {
            // Null input, non-tuple input or a null action does nothing.
            if (!IsTuple(tuple) || action == null)
            {
                return;
            }

            foreach (var propertyInfo in tuple.GetType().GetProperties())
            {
                action(propertyInfo.GetValue(tuple, null));
            }
        }

        internal static bool IsTuple(object tuple)
        {
            if (tuple == null)
            {
                return false;
            }

            var type = tuple.GetType();

            // The full-name prefix check rules out same-named types outside System; Tuple`8 and
            // ValueTuple types do not match.
            return TypeNamesList.Any(e => e == type.Name) &&
                (type.ToString().StartsWith(TupleTypeNameStart));
        }
    }
}
