using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
    /// <summary>
    /// Represents a basic Expression that has a value of True, False, or Unknown.
    /// Unknown is used to indicate a value has been cleared for some reason, or a value
    /// hasn't been written yet.
    /// </summary>
    /// <typeparam name="T">The type on which the mathematical comparison is to be made. There is no restriction as to the type that can be present save for the obvious constraint that the type must be comparable (`IComparable`).</typeparam>
    public abstract class AbstractBasicExpression<T> : Expression where T : IComparable
    {
        private delegate bool EvaluationDelegate(T value);

        private readonly BasicComparator comparator;
        private readonly T comparand;

        /// <inheritdoc />
        public abstract override TernaryLogic Evaluate();

        /// <summary>
        /// If not assigned, all evaluations will result 'unknown,' `TernaryLogic.Unknown`.
        /// </summary>
        protected bool ValueIsUnassigned { get; set; } = true;

        /// <summary>
        /// The comparison function is built once here, so the comparator and comparand are fixed
        /// for the life of the expression.
        /// </summary>
        protected AbstractBasicExpression(BasicComparator comparator, T comparand)
        {
            this.comparator = comparator;
            this.comparand = comparand;
            CreateEvaluationFunction();
        }

        private EvaluationDelegate EvaluationFunction { get; set; }

        /// <summary>
        /// Removes any value reference so that all further evaluations will return `TernaryLogic.Unknown`.
        /// `ValueIsUnassigned` is used to indicate this state.
        /// </summary>
        public void ClearAssignment()
        {
            // Only the flag changes. The stored value or list stays until the next update
            // overwrites it.
            ValueIsUnassigned = true;
        }

        /// <summary>
        /// This never yields Unknown. Unknown comes only from an unassigned value or, for lists,
        /// from the unknowns flag.
        /// </summary>
        protected TernaryLogic TernaryEvaluationFunction(T value) => EvaluationFunction(value) ? TernaryLogic.True : TernaryLogic.False;

        private void CreateEvaluationFunction()
        {
            // Each case computes value.CompareTo(comparand). For comparand 10 and value 12,
            // CompareTo is positive, so GreaterThan gives True and LessThan gives False.
            switch (comparator)
            {

                case BasicComparator.Equals:
                    {
                        EvaluationFunction = value =>
                        {
                            // For a null value the lifted result is null, and null == 0 is false,
                            // so null never equals the comparand.
                            return value?.CompareTo(comparand) == 0;
                        };
                        break;
                    }
                case BasicComparator.NotEquals:
                    {
                        EvaluationFunction = value =>
                        {
                            // null != 0 is true, so a null value satisfies NotEquals.
                            return value?.CompareTo(comparand) != 0;
                        };
                        break;
                    }
                case BasicComparator.GreaterThan:
                    {
                        EvaluationFunction = value =>
                        {
                            // A null value makes this and the other ordering comparisons false.
                            return value?.CompareTo(comparand) > 0;
                        };
                        break;
                    }
                case BasicComparator.GreaterThanOrEqual:
                    {
                        EvaluationFunction = value =>
                        {
                            return value?.CompareTo(comparand) >= 0;
                        };
                        break;
                    }
                case BasicComparator.LessThan:
                    {
                        EvaluationFunction = value =>
                        {
                            return value?.CompareTo(comparand) < 0;
                        };
                        break;
                    }
                case BasicComparator.LessThanOrEqual:
                    {
                        EvaluationFunction = value =>
                        {
                            return value?.CompareTo(comparand) <= 0;
                        };
                        break;
                    }
                default:
                    return;
            }
        }
    }
}
