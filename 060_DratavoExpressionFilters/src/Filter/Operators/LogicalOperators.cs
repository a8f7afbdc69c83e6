namespace Dratavo.ExpressionFilters.Filter.Operators;

/// <summary>
/// A logical operation between conditions.
/// </summary>
public enum LogicalOperators
{
    /// <summary>
    /// The zero default; never a valid operator.
    /// </summary>
    Unknown,
    //OR with left and right conditions and check if either are true.
    Or,
    //AND with left and right conditions and check if both are true.
    And
}
