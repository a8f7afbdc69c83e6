/*
 * Translates the library's comparison, date-range and logical operator enums into the keyword text
 * of the external filter syntax, and uses a comma as the array delimiter. Each mapping is a switch
 * expression over one enum. Any value without a case throws ArgumentOutOfRangeException naming the
 * argument, so a new enum member needs a matching case here.
 */
using System.Globalization;
using Dratavo.ExpressionFilters.Filter;
using Dratavo.ExpressionFilters.Filter.Expression.Range;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Implementation.Filter
{
    internal sealed class FilterSyntaxMapper : IFilterSyntaxMapper
    {
        /// <summary>
        /// Single-character results are built with the invariant culture, so the text does not
        /// depend on the current thread's culture.
        /// </summary>
        public string ArrayDelimiter() => ','.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Most negated operators are the positive keyword with NOT in front, but NotEqual maps to
        /// &lt;&gt;. IsNull and IsNotNull are written as the phrases IS NULL and IS NOT NULL.
        /// </summary>
        public string ToExternalFilterExpression(ComparisonOperators comparisonOperator)
            => comparisonOperator switch
            {
                ComparisonOperators.Equal => '='.ToString(CultureInfo.InvariantCulture),
                ComparisonOperators.NotEqual => "<>",
                ComparisonOperators.Contains => "CONTAINS",
                ComparisonOperators.NotContains => "NOT CONTAINS",
                ComparisonOperators.StartsWith => "STARTS WITH",
                ComparisonOperators.NotStartsWith => "NOT STARTS WITH",
                ComparisonOperators.EndsWith => "ENDS WITH",
                ComparisonOperators.NotEndsWith => "NOT ENDS WITH",
                ComparisonOperators.GreaterThan => '>'.ToString(CultureInfo.InvariantCulture),
                ComparisonOperators.LessThan => '<'.ToString(CultureInfo.InvariantCulture),
                ComparisonOperators.GreaterThanOrEqual => ">=",
                ComparisonOperators.LessThanOrEqual => "<=",
                ComparisonOperators.Between => "BETWEEN",
                ComparisonOperators.NotBetween => "NOT BETWEEN",
                ComparisonOperators.Within => "WITHIN",
                ComparisonOperators.NotWithin => "NOT WITHIN",
                ComparisonOperators.In => "IN",
                ComparisonOperators.NotIn => "NOT IN",
                ComparisonOperators.IsNull => "IS NULL",
                ComparisonOperators.IsNotNull => "IS NOT NULL",
                _ => throw new ArgumentOutOfRangeException(nameof(comparisonOperator), comparisonOperator, null),
            };

        /// <summary>
        /// Produces plural unit keywords; for example, Days gives DAYS.
        /// </summary>
        public string ToExternalFilterExpression(DateRangeTypes dateRange)
            => dateRange switch
            {
                DateRangeTypes.Hours => "HOURS",
                DateRangeTypes.Days => "DAYS",
                DateRangeTypes.Weeks => "WEEKS",
                DateRangeTypes.Months => "MONTHS",
                DateRangeTypes.Years => "YEARS",
                _ => throw new ArgumentOutOfRangeException(nameof(dateRange), dateRange, null),
            };

        /// <summary>
        /// Maps Or and And to their upper-case keywords. A value without a case is reported in the
        /// exception under the parameter name dateRange.
        /// </summary>
        public string ToExternalFilterExpression(LogicalOperators dateRange)
            => dateRange switch
            {
                LogicalOperators.Or => "OR",
                LogicalOperators.And => "AND",
                _ => throw new ArgumentOutOfRangeException(nameof(dateRange), dateRange, null),
            };
    }
}
