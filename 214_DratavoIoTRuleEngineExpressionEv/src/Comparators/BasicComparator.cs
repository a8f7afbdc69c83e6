/*
 * Names the six comparisons a basic expression makes between a value and its comparand through
 * CompareTo.
 */
namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators
{
    public enum BasicComparator
    {
        Equals = 0,
        NotEquals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }
}
