/*
 * Contract for a list-comparison node: it mirrors the singular form, adds the
 * AllValuesMustSatisfyExpression flag, and holds a list expression instead of a singular one.
 */
using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;

namespace Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic
{
    public interface IBasicListExpressionContext<T> : IExpressionContext
        where T : IComparable
    {
        BasicComparator Comparator { get; }

        T Comparand { get; }

        bool AllValuesMustSatisfyExpression { get; }

        IBasicListExpression<T> Expression { get; set; }
    }
}
