/*
 * Maps time-unit token types onto the matching date range kinds through an extension method.
 */
using System;
using Dratavo.ExpressionFilters.Filter.Expression.Range;
using Dratavo.ExpressionFilters.Implementation.Filter.Core.Tokens;

namespace Dratavo.ExpressionFilters.Implementation.Filter.Core.Operators
{
    internal static class DateRangeConverter
    {
        public static DateRangeTypes ToRangeType(this FilterTokenType tokenType)
        {
            // Only the five time units map; any other token, such as a size unit, throws
            // ArgumentOutOfRangeException, so callers must check the token first.
            return tokenType switch
            {
                FilterTokenType.Hours => DateRangeTypes.Hours,
                FilterTokenType.Days => DateRangeTypes.Days,
                FilterTokenType.Weeks => DateRangeTypes.Weeks,
                FilterTokenType.Months => DateRangeTypes.Months,
                FilterTokenType.Years => DateRangeTypes.Years,
                _ => throw new ArgumentOutOfRangeException(nameof(tokenType))
            };
        }
    }
}
