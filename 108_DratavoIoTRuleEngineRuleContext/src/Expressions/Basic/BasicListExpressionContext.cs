/*
 * Describes a comparison applied across a list of values: a comparator, a comparand, and a flag on
 * whether all values must satisfy it, plus a settable list-expression slot.
 */
using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic
{
    public class BasicListExpressionContext<T> : IBasicListExpressionContext<T>
        where T : IComparable
    {
        public BasicListExpressionContext(BasicComparator comparator, T comparand, bool allValuesMustSatisfyExpression)
        {
            Comparator = comparator;
            Comparand = comparand;
            AllValuesMustSatisfyExpression = allValuesMustSatisfyExpression;
        }

        public BasicComparator Comparator { get; }

        public T Comparand { get; }

        /// <summary>
        /// The flag is only stored here; what true or false does to a match is decided by the code
        /// that reads this context.
        /// </summary>
        public bool AllValuesMustSatisfyExpression { get; }

        /// <summary>
        /// Settable after construction and null until assigned, unlike the read-only members.
        /// </summary>
        public IBasicListExpression<T> Expression { get; set; }
    }
}
