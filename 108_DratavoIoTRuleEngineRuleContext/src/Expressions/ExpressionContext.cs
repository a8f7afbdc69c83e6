/*
 * Wraps another expression context as its BaseExpressionContext and itself counts as an
 * IExpressionContext, so it can stand at the root of a tree.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions
{
    public class ExpressionContext : IExpressionContext
    {
        public ExpressionContext(IExpressionContext expressionContext)
        {
            BaseExpressionContext = expressionContext;
        }

        public IExpressionContext BaseExpressionContext { get; }
    }
}
