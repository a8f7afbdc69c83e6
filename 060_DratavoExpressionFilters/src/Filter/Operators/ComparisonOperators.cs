namespace Dratavo.ExpressionFilters.Filter.Operators;

/// <summary>
/// The comparison between a symbol and a value to determine if it is true or false
/// </summary>
public enum ComparisonOperators
{
    //Do not use - only to catch errors
    Unknown,
    //Equal to.
    Equal,
    //Not equal to.
    NotEqual,
    //Include the value.
    Contains,
    //Do not include the value.
    NotContains,
    //The value must be at the beginning.
    StartsWith,
    //The value must not be at the beginning.
    NotStartsWith,
    //The value must be at the end.
    EndsWith,
    //The value must not be at the end.
    NotEndsWith,
    //Greater than value.
    GreaterThan,
    //Lesser than the value.
    LessThan,
    //Greater than or equal to.
    GreaterThanOrEqual,
    //Lesser than or equal to.
    LessThanOrEqual,
    //Between a given range.
    Between,
    //Not between a given range.
    NotBetween,
    //Has occured within a given time.
    Within,
    //Not occured within a given time.
    NotWithin,
    //Any of the values in a given array match.
    Any,
    //Any of the values in a given array match.
    In,
    //None of the values in a given array match.
    NotIn,
    //The value is invalid
    IsNull,
    /// <summary>
    /// Unknown is the zero default, so an unset operator is caught rather than read as Equal.
    /// </summary>
    IsNotNull
}
