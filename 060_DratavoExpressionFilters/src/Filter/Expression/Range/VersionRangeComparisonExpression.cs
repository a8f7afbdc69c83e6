/*
 * Holds a range of Core.Version.Version values for a named operand and dispatches to the visitor's
 * VersionRange method. After the base operand and operator checks, the constructor requires both
 * bounds and orders them with CompareTo.
 */
using System;

using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Represents a version range comparison.
    /// </summary>
    public sealed class VersionRangeComparisonExpression : RangeExpression<Core.Version.Version>
    {
        public VersionRangeComparisonExpression(String operand, ComparisonOperators filterComparisonOperator, Core.Version.Version minimal, Core.Version.Version maximum) : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // Both bounds must be present before CompareTo is called on the minimum.
            if (minimal == null)
            {
                throw new ArgumentNullException(nameof(minimal));
            }

            if (maximum == null)
            {
                throw new ArgumentNullException(nameof(maximum));
            }

            // A CompareTo result above zero means the minimum sorts after the maximum. Equal
            // versions give zero and are accepted.
            if (minimal.CompareTo(maximum) > 0)
            {
                throw new ArgumentException($"Invalid range for version range comparison - '{minimal}' - '{maximum}'.");
            }
        }

        /// <inheritdoc />
        public override TResult Execute<TResult>(IExpressionVisitor<TResult> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VersionRange(this);
        }
    }
}
