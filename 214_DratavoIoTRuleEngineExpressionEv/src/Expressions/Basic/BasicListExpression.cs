using System;
using System.Collections.Generic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
    /// <summary>
    /// Represents a (potentially multi-valued) basic Expression with a value of True, False, or Unknown.
    /// </summary>
    /// <typeparam name="T">The type on which the mathematical comparison is to be made. There is no restriction as to the type that can be present save for the obvious constraint that the type must be comparable (`IComparable`).</typeparam>
    public class BasicListExpression<T> : AbstractBasicExpression<T>, IBasicListExpression<T> where T : IComparable
    {
        private readonly List<T> values = new List<T>();
        /// <summary>
        /// Every UpdateValues call overwrites this, so it only matters once a list has been
        /// assigned.
        /// </summary>
        private bool valuesHaveUnknowns = true;

        /// <summary>
        /// Constructor to create a multi-valued Basic Expression.
        /// </summary>
        /// <param name="comparator">Mathematical comparison operator.</param>
        /// <param name="comparand">Expected value of comparison.</param>
        /// <param name="allValuesSatisfyExpression">If false, any one comparison evaluation must be true, others false or unknown to make the expression true.
        /// If true,  all comparison evaluations must be true to make the expression true.</param>
        public BasicListExpression(BasicComparator comparator, T comparand, bool allValuesSatisfyExpression) : base(comparator, comparand)
        {
            AndedList = allValuesSatisfyExpression;
        }

        /// <summary>
        /// If false, any one comparison evaluation must be true, others false or unknown to make the expression true.
        /// If true, all comparison evaluations must be true to make the expression true.
        /// </summary>
        public bool AndedList { get; }

        /// <inheritdoc />
        public override TernaryLogic Evaluate()
        {
            if (!ValueIsUnassigned)
            {
                if (!AndedList)
                {
                    return EvaluateOredList();
                }
                return EvaluateAndedList();
            }
            return TernaryLogic.Unknown;
        }

        /// <summary>
        /// Provide the expression with an array of values of type T with which to perform its comparison evaluation. If
        /// the `valuesHaveExcludedUnknowns` parameter is true, the evaluation starts from an unknown result.
        /// </summary>
        /// <param name="updatedValues">The array of values of type T against which this expression's operator comparison will be performed.</param>
        /// <param name="valuesHaveExcludedUnknowns">Should always be FALSE; only provide values that are explicitly false/true and NOT unknown.</param>
        public void UpdateValues(IEnumerable<T> updatedValues, bool valuesHaveExcludedUnknowns = false)
        {
            // The flags are set and the list is replaced before the event fires, so handlers see
            // the new values. The sequence is copied, and later changes to the caller's collection
            // are not seen. A null sequence makes AddRange throw.
            ValueIsUnassigned = false;
            valuesHaveUnknowns = valuesHaveExcludedUnknowns;
            values.Clear();
            values.AddRange(updatedValues);
            OnExpressionUpdated(EventArgs.Empty);
        }

        private TernaryLogic EvaluateAndedList()
        {
            // Starting from Unknown means the result can become False but never True. An empty
            // list gives True when no unknowns are flagged.
            var result = valuesHaveUnknowns ? TernaryLogic.Unknown : TernaryLogic.True;
            foreach (var value in values)
            {
                result = TernaryLogicExtensions.And(result, TernaryEvaluationFunction(value));
                // And with False is always False, so the remaining values are skipped. Example:
                // GreaterThan 10 over [12, 8, 15] stops at 8 with False.
                if (result == TernaryLogic.False)
                {
                    return result;
                }
            }
            return result;
        }
        private TernaryLogic EvaluateOredList()
        {
            // Starting from Unknown turns an all-False list into Unknown. An empty list gives
            // False when no unknowns are flagged.
            var result = valuesHaveUnknowns ? TernaryLogic.Unknown : TernaryLogic.False;
            foreach (var value in values)
            {
                result = TernaryLogicExtensions.Or(result, TernaryEvaluationFunction(value));
                // Or with True is always True, so evaluation stops at the first satisfying value.
                if (result == TernaryLogic.True)
                {
                    return result;
                }
            }
            return result;
        }
    }
}
