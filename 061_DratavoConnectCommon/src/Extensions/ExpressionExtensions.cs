using System.Linq.Expressions;

namespace Dratavo.Connect.Common.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Joins the predicates with AndAlso when condition is true; otherwise returns left unchanged
        /// (right is then not looked at and may be null). The result keeps left's parameter, so it
        /// still translates to SQL.
        /// </summary>
        public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> left, bool condition,
            Expression<Func<T, bool>> right)
        {
            if (!condition)
            {
                return left;
            }

            var rightBody = new ParameterReplacer(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, rightBody), left.Parameters);
        }

        private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) =>
                node == from ? to : base.VisitParameter(node);
        }
    }
}
