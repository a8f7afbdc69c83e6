namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Binary
{
    /// <summary>
    /// Represents an expression with an AND binary operator and the two expressional values it acts upon.
    /// </summary>
    public interface IAndExpression : IBinaryExpression
    {
    }
}
