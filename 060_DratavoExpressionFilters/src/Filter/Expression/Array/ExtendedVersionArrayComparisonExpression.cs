using System;
using System.Collections.Immutable;
using Dratavo.ExpressionFilters.Core.Version;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    /// <summary>
    /// Array comparison oparations expression.
    /// The array is modelled as <see cref="IImmutableSet{T}"/> because we do not care
    /// about the order nor about the duplicates. The immutable property is also a requirement.
    /// </summary>
    public sealed class ExtendedVersionArrayComparisonExpression
        : ArrayComparisonExpression<ExtendedVersion>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedVersionArrayComparisonExpression"/> type.
        /// </summary>
        /// <param name="operand">The operand of the filter, which is either a <see cref="Symbol.SymbolTypes"/> or a <see cref="ComparisonOperators"/>.</param>
        /// <param name="filterComparisonOperator"> The comparison operator. See <see cref="ComparisonOperators"/>. </param>
        /// <param name="values">The expected value.</param>
        public ExtendedVersionArrayComparisonExpression(string operand,
            ComparisonOperators filterComparisonOperator, IImmutableSet<ExtendedVersion> values)
            : base(operand, filterComparisonOperator, values)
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
            // A null visitor is rejected up front, as in the other expression types.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.ExtendedVersionArrayComparison(this);
        }
    }
}
