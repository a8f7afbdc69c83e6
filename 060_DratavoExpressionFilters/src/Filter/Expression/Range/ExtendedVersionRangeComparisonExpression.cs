using System;
using Dratavo.ExpressionFilters.Core.Version;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Range
{
    /// <summary>
    /// Comparison operations expression with comparison operators <see cref="ComparisonOperators.Inside"/>
    /// and <see cref="ComparisonOperators.NotInside"/>.
    /// </summary>
    public sealed class ExtendedVersionRangeComparisonExpression
        : RangeExpression<ExtendedVersion>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedVersionRangeComparisonExpression"/> type.
        /// </summary>
        /// <param name="operand">The operand of the filter, which is a symbol.</param>
        /// <param name="minimal">The minimal of the expected filter values.</param>
        /// <param name="maximum">The maximum of the expected filter values.</param>
        /// <param name="filterComparisonOperator"> The comparison operator. See <see cref="ComparisonOperators"/>. </param>
        public ExtendedVersionRangeComparisonExpression(string operand, ComparisonOperators filterComparisonOperator,
            ExtendedVersion minimal, ExtendedVersion maximum)
            : base(operand, filterComparisonOperator, minimal, maximum)
        {
            // The base constructor has already run, so these checks come after it has stored both
            // bounds.
            if (minimal == null)
            {
                throw new ArgumentNullException(nameof(minimal));
            }

            if (maximum == null)
            {
                throw new ArgumentNullException(nameof(maximum));
            }

            // Equal bounds are allowed, which gives a single-point range. The order also uses the
            // display text, so "1.0" and "1.0 BETA" are distinct bounds with a fixed order.
            if (minimal.CompareTo(maximum) > 0)
            {
                throw new ArgumentException(string.Format(
                    "Invalid range for version range comparison - '{0}' - '{1}'.",
                    minimal, maximum));
            }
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
            // The visitor is checked before dispatch so that a null visitor fails with an argument
            // error.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            // Double dispatch: each expression type picks its own visitor member, so the range
            // variant reaches ExtendedVersionRange only.
            return visitor.ExtendedVersionRange(this);
        }
    }
}
