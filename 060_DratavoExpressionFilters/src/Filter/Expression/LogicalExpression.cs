using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression
{
    /// <summary>
    /// Logical expression - Consists of two child expressions together with a logical operator.
    /// </summary>
    public sealed class LogicalExpression : IFilterExpression
    {
        /// <summary>
        /// Both children are required, and the operator must be a defined member other than "_".
        /// </summary>
        public LogicalExpression(IFilterExpression left, LogicalOperators logicalOperator, IFilterExpression right)
        {
            if (logicalOperator == LogicalOperators.Unknown || !Enum.IsDefined(typeof(LogicalOperators), logicalOperator))
            {
                throw new ArgumentException(
                    $"Logical operator type '{logicalOperator}' is not defined. ",
                    nameof(logicalOperator));
            }

            Left = left ?? throw new ArgumentNullException(nameof(left));
            Operator = logicalOperator;
            Right = right ?? throw new ArgumentNullException(nameof(right));
        }

        /// <summary>
        /// Left boolean expression.
        /// </summary>
        public IFilterExpression Left { get; }

        /// <summary>
        /// Logical operator - and, or
        /// </summary>
        public LogicalOperators Operator { get; }

        /// <summary>
        /// Right boolean expression.
        /// </summary>
        public IFilterExpression Right { get; }

        /// <inheritdoc />
        public T Execute<T>(IExpressionVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // Dispatches the whole node; the visitor decides whether and in which order Left and
            // Right are visited.
            return visitor.Logical(this);
        }
    }
}
