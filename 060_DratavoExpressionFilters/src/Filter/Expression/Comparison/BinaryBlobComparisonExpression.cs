/*
 * Holds a comparison of a named operand against a BinaryBlob value and passes itself to the
 * visitor's BinaryBlobComparison method, so the visitor decides what the comparison produces.
 */
using System;

using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Comparison
{
    /// <summary>
    /// Represents a binary blob comparison.
    /// </summary>
    public sealed class BinaryBlobComparisonExpression : ComparisonExpression<BinaryBlob>
    {
        /// <summary>
        /// The base constructor rejects a blank operand and an Unknown or undefined operator before
        /// the blob is stored.
        /// </summary>
        public BinaryBlobComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, BinaryBlob value) : base(operand, filterComparisonOperator, value)
        {
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.BinaryBlobComparison(this);
        }
    }
}
