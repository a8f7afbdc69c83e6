/*
 * Contract for a single-comparison expression node: a read-only comparator and an IComparable
 * comparand of type T, plus a writable Expression property.
 */
using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic
{
    public interface IBasicExpressionContext<T> : IExpressionContext
        where T : IComparable
    {
        BasicComparator Comparator { get; }

        T Comparand { get; }

        IBasicSingularExpression<T> Expression { get; set; }
    }
}
