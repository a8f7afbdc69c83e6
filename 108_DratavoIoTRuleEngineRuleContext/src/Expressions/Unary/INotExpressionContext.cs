/*
 * Contract for a unary node holding exactly one child expression context.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Unary
{
    public interface INotExpressionContext : IExpressionContext
    {
        IExpressionContext ExpressionContext { get; }
    }
}
