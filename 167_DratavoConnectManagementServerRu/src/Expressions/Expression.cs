/*
 * A three-valued result, and the per-device evaluation and property-use contract that rule
 * expressions implement.
 */
namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;

public enum ExpressionEvalResultEnum
{
    ERROR,
    TRUE,
    FALSE
}

public interface IExpression
{
    ExpressionEvalResultEnum EvaluateExpression(int deviceId, RuleEvalContext rec);

    bool UsesProperty(string propertyId);
}
