using System.Collections;

namespace Dratavo.IoT.Common.Extensions;

/// <summary>
/// Compares list of strings.
/// </summary>
public sealed class ListComparer : EqualityComparer<List<string>>
{
    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override bool Equals(List<string>? x, List<string>? y)
    {
        // Lists are compared element by element in order; two nulls are equal and a null against a
        // list is not.
        return StructuralComparisons.StructuralEqualityComparer.Equals(x?.ToArray(), y?.ToArray());
    }

    /// <summary>
    /// <inheritdoc/>
    /// </summary>
    public override int GetHashCode(List<string> x)
    {
        // The hash is built from the elements in order, consistent with Equals.
        return StructuralComparisons.StructuralEqualityComparer.GetHashCode(x?.ToArray());
    }
}
