/*
 * Turns a parser condition into a range or enumeration condition after checking that its logical
 * expression is valid.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public static class ConditionFactory
    {
        public static ICondition Create(Common.Definitions.DataTypes.Condition condition)
        {
            if (!LogicalExpressionEvaluator.IsValidExpression(condition.expression))
            {
                throw new ArgumentException("The conditional expression " + condition.expression + " is invalid.");
            }

            // Range is checked first, so a condition that carries both a range and an enumeration
            // becomes a RangeCondition. A condition with neither falls through to the exception
            // below.
            if (condition.Range != null)
            {
                return new RangeCondition(condition.expression, condition.Range);
            }
            else if (condition.Enumeration != null)
            {
                return new EnumCondition(condition.expression, condition.Enumeration);
            }

            throw new ArgumentException("Unexcepted parser condition!");
        }
    }
}
