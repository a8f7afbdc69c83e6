/*
 * Turns a parsed comparison node into a BasicComparator by checking which of its six operator
 * token fields is set.
 */
using Antlr4.Runtime;
using Dratavo.IoT.ManagementServer.RuleEngine.Grammar;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using System;

namespace Dratavo.IoT.ManagementServer.Rules.Grammar
{
    public static class Comparators
    {
        public static BasicComparator GetComparator(ManagementRuleParser.ComparisonContext context)
        {
            // Fields are tested in a fixed order and the first non-null one decides the result, so
            // a node with several fields set yields the earliest match.
            if (context.equals != null)
            {
                return BasicComparator.Equality;
            }

            if (context.notEquals != null)
            {
                return BasicComparator.NotEquality;
            }

            if (context.greaterThan != null)
            {
                return BasicComparator.GreaterThan;
            }

            if (context.greaterThanOrEqual != null)
            {
                return BasicComparator.GreaterThanOrEqual;
            }

            if (context.lessThan != null)
            {
                return BasicComparator.LessThan;
            }

            if (context.lessThanOrEqual != null)
            {
                return BasicComparator.LessThanOrEqual;
            }

            // Reached only when no operator field is set; callers get an exception instead of a
            // default comparator.
            throw new InvalidOperationException("Invalid numeric comparator token");
        }
    }
}
