/*
 * Expression nodes accept a visitor through Execute and return what it produces.
 */
namespace Dratavo.ExpressionFilters.Filter.Expression;

public interface IFilterExpression
{
    T Execute<T>(IExpressionVisitor<T> visitor);
}
