/*
 * Describes a single comparison: a comparator and a comparand of an IComparable type T, plus a
 * settable Expression slot.
 */
using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic
{
    public class BasicExpressionContext<T> : IBasicExpressionContext<T>
        where T : IComparable
    {
        public BasicExpressionContext(BasicComparator comparator, T comparand)
        {
            Comparator = comparator;
            Comparand = comparand;
        }

        public BasicComparator Comparator { get; }

        public T Comparand { get; }

        /// <summary>
        /// Unlike the other members, this can be assigned after construction, and it stays null
        /// until something sets it.
        /// </summary>
        public IBasicSingularExpression<T> Expression { get; set; }
    }
}
