/*
 * Time units a date range can be expressed in, with Unknown first.
 */
namespace Dratavo.ExpressionFilters.Filter.Expression.Range;

//Date Range type
public enum DateRangeTypes
{
    Unknown,
    Hours,
    Days,
    Weeks,
    Months,
    Years
}
