using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
    /// <summary>
    /// Represents a basic (single value) Expression with a value of True, False, or Unknown.
    /// </summary>
    /// <typeparam name="T">The type on which the mathematical comparison is to be made. There is no restriction as to the type that can be present save for the obvious constraint that the type must be comparable (`IComparable`).</typeparam>
    public class BasicSingularExpression<T> : AbstractBasicExpression<T>, IBasicSingularExpression<T> where T : IComparable
    {
        private T value;

        /// <summary>
        /// Constructor to accept a reference to a single valued base expression.
        /// </summary>
        /// <param name="comparator">Mathematical comparison operator.</param>
        /// <param name="comparand">Expected value of comparison.</param>
        public BasicSingularExpression(BasicComparator comparator, T comparand) : base(comparator, comparand)
        {
        }

        /// <inheritdoc />
        public void UpdateValue(T updatedValue)
        {
            // The value is stored before the event fires, so listeners that evaluate inside their
            // handler see it. A null value still counts as assigned.
            ValueIsUnassigned = false;
            value = updatedValue;
            OnExpressionUpdated(EventArgs.Empty);
        }

        /// <inheritdoc />
        public override TernaryLogic Evaluate()
        {
            if (!ValueIsUnassigned)
            {
                // Null reaches the comparison here and gives False for every comparator except
                // NotEquals.
                return TernaryEvaluationFunction(value);
            }
            return TernaryLogic.Unknown;
        }
    }
}
