/*
 * Common base for filter expressions that compare a named operand against a set of values of one
 * type; each subclass only chooses the visitor method that Execute calls.
 */
using System.Collections.Immutable;
using Dratavo.ExpressionFilters.Filter.Operators;

namespace Dratavo.ExpressionFilters.Filter.Expression.Array
{
    public abstract class ArrayComparisonExpression<T> : IFilterExpression
    {
        /// <summary>
        /// Double dispatch: the visitor gets the concrete expression type and returns its own
        /// result type.
        /// </summary>
        public abstract TResult Execute<TResult>(IExpressionVisitor<TResult> visitor);

        protected ArrayComparisonExpression(string operand, ComparisonOperators filterComparisonOperator, IImmutableSet<T> values)
        {
            if (string.IsNullOrWhiteSpace(operand))
            {
                throw new ArgumentException("Operand must be specified.");
            }
            // Values outside the enum are refused, and so is Unknown.
            if (!Enum.IsDefined(typeof(ComparisonOperators), filterComparisonOperator) || filterComparisonOperator == ComparisonOperators.Unknown)
            {
                throw new ArgumentException($"Comparison operator type '{filterComparisonOperator}' is not defined. ", nameof(filterComparisonOperator));
            }
            Operand = operand;
            FilterComparisonOperator = filterComparisonOperator;
            // A null set throws ArgumentException, not ArgumentNullException; an empty set is
            // accepted.
            Values = values ?? throw new ArgumentException("No array of values provided.");
        }
        public string Operand { get; }
        public ComparisonOperators FilterComparisonOperator { get; }
        public IImmutableSet<T> Values { get; }
    }
}
