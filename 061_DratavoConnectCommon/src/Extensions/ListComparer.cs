/*
 * Treats two string lists as equal when they hold the same items in the same order, by copying
 * each to an array for the structural comparer.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Compares lists for structural equality using list item string values.
    /// </summary>
    public sealed class ListComparer : EqualityComparer<List<string>>
    {
        public override bool Equals(List<string> x, List<string> y)
        {
            // Two null lists compare equal, but a null list and an empty list do not.
            return StructuralComparisons.StructuralEqualityComparer.Equals(x?.ToArray(), y?.ToArray());
        }

        public override int GetHashCode(List<string> x)
        {
            // The hash comes from the array's items, so lists that compare equal get the same
            // hash.
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(x?.ToArray());
        }
    }
}
