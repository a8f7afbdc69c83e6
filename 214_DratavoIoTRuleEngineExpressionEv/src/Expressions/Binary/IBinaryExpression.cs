/*
 * Exposes the two operand expressions that an and/or expression combines and listens to for
 * updates.
 */
namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Binary
{
    public interface IBinaryExpression : IExpression
    {
        IExpression FirstExpression { get; }

        IExpression SecondExpression { get; }
    }
}
