/*
 * Defines one visit method per filter expression kind, each returning a caller-chosen T. Typed
 * kinds come as a single-value comparison and, for most types, an array form, a range form or
 * both. Logical, Join, NullComparison and Negated are the composite and special cases.
 */
using Dratavo.ExpressionFilters.Filter.Expression.Array;
using Dratavo.ExpressionFilters.Filter.Expression.Comparison;
using Dratavo.ExpressionFilters.Filter.Expression.Range;

namespace Dratavo.ExpressionFilters.Filter.Expression;

/// <summary>
/// The out modifier makes T covariant, so a visitor returning string can be used where one
/// returning object is expected.
/// </summary>
public interface IExpressionVisitor<out T>
{
    /// <summary>
    /// Binary blobs get comparison and array forms but no range form.
    /// </summary>
    T BinaryBlobComparison(BinaryBlobComparisonExpression expression);
    T BinaryBlobArrayComparison(BinaryBlobArrayComparisonExpression expression);
    /// <summary>
    /// Booleans have only the single-value comparison.
    /// </summary>
    T BooleanComparison(BooleanComparisonExpression expression);
    T EnumComparison(EnumComparisonExpression expression);
    T EnumArrayComparison(EnumArrayComparisonExpression expression);
    T ByteComparison(ByteComparisonExpression expression);
    T ByteArrayComparison(ByteArrayComparisonExpression expression);
    T ByteRange(ByteRangeComparisonExpression expression);
    T ShortComparison(ShortComparisonExpression expression);
    T ShortArrayComparison(ShortArrayComparisonExpression expression);
    T ShortRange(ShortRangeComparisonExpression expression);
    T IntegerComparison(IntegerComparisonExpression expression);
    T IntegerArrayComparison(IntegerArrayComparisonExpression expression);
    T IntegerRange(IntegerRangeComparisonExpression expression);
    T LongComparison(LongComparisonExpression expression);
    /// <summary>
    /// Floats have comparison and range forms but no array form.
    /// </summary>
    T FloatComparison(FloatComparisonExpression expression);
    T LongArrayComparison(LongArrayComparisonExpression expression);
    T LongRange(LongRangeComparisonExpression expression);
    T FloatRange(FloatRangeComparisonExpression expression);
    T StringComparison(StringComparisonExpression expression);
    T StringArrayComparison(StringArrayComparisonExpression expression);
    T VersionComparison(VersionComparisonExpression expression);
    T VersionArrayComparison(VersionArrayComparisonExpression expression);
    T VersionRange(VersionRangeComparisonExpression expression);
    T ExtendedVersionComparison(ExtendedVersionComparisonExpression expression);
    T ExtendedVersionArrayComparison(ExtendedVersionArrayComparisonExpression expression);
    T ExtendedVersionRange(ExtendedVersionRangeComparisonExpression expression);
    T DateComparison(DateComparisonExpression expression);
    /// <summary>
    /// DateWithin is separate from DateRange, so date filters can be visited in either form.
    /// </summary>
    T DateWithin(DateWithinComparisonExpression expression);
    T DateRange(DateRangeComparisonExpression expression);
    /// <summary>
    /// These last four carry no value type of their own.
    /// </summary>
    T Logical(LogicalExpression expression);
    T Join(JoinExpression expression);
    T NullComparison(NullComparisonExpression expression);
    T Negated(NegatedExpression expression);
}
