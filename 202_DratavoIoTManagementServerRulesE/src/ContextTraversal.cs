/*
 * Walks an expression tree depth-first, going down through binary and negation nodes, to collect
 * its leaf contexts from left to right. The property and selection collectors use the same
 * recursion and differ only in the type each leaf is cast to. The entity lookup builds on the
 * property collector. All three expect every leaf to be of the requested type.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.ManagementServer.Rules.Context.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Unary;

namespace Dratavo.IoT.ManagementServer.Rules.Engine
{
    internal static class ContextTraversal
    {
        /// <summary>
        /// Each call builds a fresh list and appends its children's results, first operand before
        /// second, so a tree shaped (A and not B) yields [A, B]. Duplicates are kept. A leaf that
        /// is not a property context throws InvalidCastException at the cast.
        /// </summary>
        internal static IList<IPropertyExpressionContext> GetPropertyExpressionContexts(IExpressionContext context)
        {
            var propertyExpressionContexts = new List<IPropertyExpressionContext>();

            if (context is IBinaryExpressionContext binaryExpressionContext)
            {
                propertyExpressionContexts.AddRange(GetPropertyExpressionContexts(binaryExpressionContext.FirstExpressionContext));
                propertyExpressionContexts.AddRange(GetPropertyExpressionContexts(binaryExpressionContext.SecondExpressionContext));
            }
            else if (context is INotExpressionContext notExpressionContext)
            {
                propertyExpressionContexts.AddRange(GetPropertyExpressionContexts(notExpressionContext.ExpressionContext));
            }
            else
            {
                // A null context fails both type tests, and casting null succeeds, so it is added
                // as a null entry.
                propertyExpressionContexts.Add((IPropertyExpressionContext)context);
            }

            return propertyExpressionContexts;
        }

        /// <summary>
        /// Same traversal, order and duplicate handling as the property collector, with leaves cast
        /// to selection contexts instead.
        /// </summary>
        internal static IList<ISelectionExpressionContext> GetSelectionExpressionContexts(IExpressionContext context)
        {
            var selectionExpressionContexts = new List<ISelectionExpressionContext>();

            if (context is IBinaryExpressionContext binaryExpressionContext)
            {
                selectionExpressionContexts.AddRange(GetSelectionExpressionContexts(binaryExpressionContext.FirstExpressionContext));
                selectionExpressionContexts.AddRange(GetSelectionExpressionContexts(binaryExpressionContext.SecondExpressionContext));
            }
            else if (context is INotExpressionContext notExpressionContext)
            {
                selectionExpressionContexts.AddRange(GetSelectionExpressionContexts(notExpressionContext.ExpressionContext));
            }
            else
            {
                selectionExpressionContexts.Add((ISelectionExpressionContext)context);
            }

            return selectionExpressionContexts;
        }

        internal static IList<IEntityContext> GetExpressionEntityContexts(IExpressionContext context)
        {
            // Gives one entity per property leaf, in leaf order, so an entity referenced twice
            // appears twice.
            return GetPropertyExpressionContexts(context).Select(propertyContext => propertyContext.EntityContext).ToList();
        }
    }
}
