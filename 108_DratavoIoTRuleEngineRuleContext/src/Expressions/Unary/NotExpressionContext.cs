/*
 * Holds the single operand of a NOT node; the child can be any expression context, including
 * another NOT node.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Unary
{
    public class NotExpressionContext : INotExpressionContext
    {
        public NotExpressionContext(IExpressionContext expressionContext)
        {
            ExpressionContext = expressionContext;
        }

        public IExpressionContext ExpressionContext { get; }
    }
}
