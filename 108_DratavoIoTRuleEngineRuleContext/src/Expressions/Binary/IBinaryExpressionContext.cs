/*
 * Contract for expression nodes with two children, each itself any IExpressionContext, so trees
 * can nest to any depth.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary
{
    public interface IBinaryExpressionContext : IExpressionContext
    {
        IExpressionContext FirstExpressionContext { get; }

        IExpressionContext SecondExpressionContext { get; }
    }
}
