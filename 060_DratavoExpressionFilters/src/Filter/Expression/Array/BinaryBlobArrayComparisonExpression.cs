/*
 * Array comparison whose values are BinaryBlob instances; the base constructor validates the
 * operand, the operator and the set.
 */
using System.Collections.Immutable;
using Dratavo.ExpressionFilters.Core.Binary;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public sealed class BinaryBlobArrayComparisonExpression : ArrayComparisonExpression<BinaryBlob>
    {
        public BinaryBlobArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<BinaryBlob> values)
            : base(operand, filterComparisonOperator, values)
        {
        }
        /// <summary>
        /// Rejects a null visitor, then passes this expression to BinaryBlobArrayComparison and
        /// returns the visitor's result.
        /// </summary>
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }
            return visitor.BinaryBlobArrayComparison(this);
        }
    }
}
