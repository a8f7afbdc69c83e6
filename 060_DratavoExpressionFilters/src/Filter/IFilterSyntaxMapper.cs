using Dratavo.ExpressionFilters.Filter.Expression.Range;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter;

/// <summary>
/// Provides utility methods for mapping syntax elements of the Expression Filters library between
/// its internal representation and external representations.
/// </summary>
public interface IFilterSyntaxMapper
{
    /// <summary>
    /// Gets the delimited character used to separate elements within arrays for comparison operations.
    /// </summary>
    /// <returns>The character used as the delimiter for array elements.</returns>
    string ArrayDelimiter();

    /// <summary>
    /// Converts a comparison operator to its corresponding external filter expression representation.
    /// </summary>
    /// <param name="comparisonOperator">The <see cref="ComparisonOperators"/> to be converted.</param>
    /// <returns>The string representation of the external filter expression.</returns>
    string ToExternalFilterExpression(ComparisonOperators comparisonOperator);

    /// <summary>
    /// Converts a date range type to its corresponding expression representation.
    /// </summary>
    /// <param name="dateRange">The <see cref="DateRangeTypes"/> to convert.</param>
    /// <returns>The string representation of the date range expression.</returns>
    string ToExternalFilterExpression(DateRangeTypes dateRange);

    /// <summary>
    /// Converts a logical operator to its corresponding external filter expression representation.
    /// </summary>
    /// <param name="dateRange">The <see cref="LogicalOperators"/> to be converted.</param>
    /// <returns>The string representation of the external filter expression.</returns>
    string ToExternalFilterExpression(LogicalOperators dateRange);
}
