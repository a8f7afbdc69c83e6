/*
 * Marks a pair of sub-expressions as joined by OR; like the AND variant, it differs from the base
 * only by type.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary
{
    public class OrExpressionContext : BinaryExpressionContext, IOrExpressionContext
    {
        public OrExpressionContext(IExpressionContext firstExpressionContext, IExpressionContext secondExpressionContext)
            : base(firstExpressionContext, secondExpressionContext)
        {
        }
    }
}
