/*
 * Internal expression contract: evaluate against a rule context, or report whether a property is
 * used.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;

interface IExpression
{
    ExpressionEvalResult EvaluateExpression(RuleEvalContext rec, ExpressionDebugTree debugTree);
    bool UsesProperty(string propertyId);
}
