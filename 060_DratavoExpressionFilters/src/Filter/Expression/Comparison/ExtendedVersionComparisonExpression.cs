using System;
using Dratavo.ExpressionFilters.Core.Version;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Comparison operations expression.
    /// </summary>
    public sealed class ExtendedVersionComparisonExpression
        : ComparisonExpression<ExtendedVersion>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedVersionComparisonExpression"/> type.
        /// </summary>
        /// <param name="operand">The operand of the filter, which is either a <see cref="Symbol.SymbolTypes"/> or a <see cref="ComparisonOperators"/>.</param>
        /// <param name="filterComparisonOperator"> The comparison operator. See <see cref="ComparisonOperators"/>. </param>
        /// <param name="value">The expected value.</param>
        public ExtendedVersionComparisonExpression(string operand,
            ComparisonOperators filterComparisonOperator, ExtendedVersion value)
            : base(operand, filterComparisonOperator, value)
        {
            // Nothing to do.
        }

        /// <summary>
        ///    Executes the expression.
        /// </summary>
        /// <typeparam name="TResult"> The type of the result.  </typeparam>
        /// <param name="visitor"> The visitor that traverses the expression. </param>
        /// <returns> The result of the execution of the expression. </returns>
        /// <exception cref="ArgumentNullException"> If the parameter visitor equals <c>null</c>. </exception>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            // This check runs before dispatch, so a null visitor gives an argument error instead
            // of a null dereference.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // Dispatches to the single-value member. The comparison semantics for the operator
            // live in the visitor, not here.
            return visitor.ExtendedVersionComparison(this);
        }
    }
}
