/*
 * Marks a pair of sub-expressions as joined by AND; it adds nothing to the base except its
 * IAndExpressionContext type.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary
{
    public class AndExpressionContext : BinaryExpressionContext, IAndExpressionContext
    {
        public AndExpressionContext(IExpressionContext firstExpressionContext, IExpressionContext secondExpressionContext) 
            : base(firstExpressionContext, secondExpressionContext)
        {
        }
    }
}
