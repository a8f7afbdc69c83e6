/*
 * Shared base for two-operand expression nodes, keeping the first and second sub-expressions
 * read-only; only the concrete subclass type tells which operator joins them.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary
{
    public abstract class BinaryExpressionContext : IBinaryExpressionContext
    {
        /// <summary>
        /// Protected, so it can be called only from subclass constructors such as the AND and OR
        /// variants.
        /// </summary>
        protected BinaryExpressionContext(IExpressionContext firstExpressionContext, IExpressionContext secondExpressionContext)
        {
            FirstExpressionContext = firstExpressionContext;
            SecondExpressionContext = secondExpressionContext;
        }

        public IExpressionContext FirstExpressionContext { get; }

        public IExpressionContext SecondExpressionContext { get; }
    }
}
