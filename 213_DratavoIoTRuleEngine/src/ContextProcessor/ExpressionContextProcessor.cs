/*
 * Converts an expression context tree into an evaluator expression tree by recursion. And, Or and
 * Not contexts are matched by pattern: their child contexts are converted first and the results
 * are combined. Leaf contexts are recognized by reflection as implementing the generic basic or
 * basic-list interface. The matching private generic helper is then closed over that interface's
 * type argument and invoked. Each leaf helper also writes the built expression back onto its
 * context before returning it.
 */
using System;
using System.Linq;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Basic;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Binary;
using Dratavo.IoT.RuleEngine.RuleContext.Expressions.Unary;

namespace Dratavo.IoT.RuleEngine.ContextProcessor
{
    /// <summary>
    /// An extension class used to process expressions based on their type.
    /// </summary>
    internal static class ExpressionContextProcessor
    {
        /// <summary>
        /// Composite shapes are tried first, then basic, then basic-list, so a context implementing
        /// both generic interfaces takes the basic path. A null context skips every switch case and
        /// fails at GetType with a NullReferenceException.
        /// </summary>
        internal static IExpression Process(this IExpressionContext context)
        {
            switch (context)
            {
                case IAndExpressionContext andExpressionContext:
                    return ProcessAnd(andExpressionContext);
                case IOrExpressionContext orExpressionContext:
                    return ProcessOr(orExpressionContext);
                case INotExpressionContext notExpressionContext:
                    return ProcessNot(notExpressionContext);
            }

            // The element type is only known at run time: for IBasicExpressionContext<int>, the
            // type argument int is used to build ProcessBasic<int>.
            Type typeBasic = context.GetType().GetInterfaces()
                .FirstOrDefault(x =>
                    x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicExpressionContext<>));
            if (typeBasic != null)
            {
                // The helper is looked up by its name string, so renaming ProcessBasic or
                // ProcessBasicList makes GetMethod return null and this call fail at run time.
                // Exceptions raised inside the helper arrive wrapped in a
                // TargetInvocationException.
                return (IExpression) typeof(ExpressionContextProcessor)
                    .GetMethod("ProcessBasic", System.Reflection.BindingFlags.NonPublic |
                                               System.Reflection.BindingFlags.Static)
                    .MakeGenericMethod(typeBasic.GetGenericArguments()[0]).Invoke(null, new object[]{context});
            }

            Type typeList = context.GetType().GetInterfaces()
                .FirstOrDefault(x =>
                    x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBasicListExpressionContext<>));
            if (typeList != null)
            {
                return (IExpression) typeof(ExpressionContextProcessor)
                    .GetMethod("ProcessBasicList", System.Reflection.BindingFlags.NonPublic |
                                                   System.Reflection.BindingFlags.Static)
                    .MakeGenericMethod(typeList.GetGenericArguments()[0]).Invoke(null, new object[]{context});
            }

            throw new InvalidOperationException("Unexpected IExpressionContext type.");
        }

        private static IExpression ProcessAnd(IAndExpressionContext context)
        {
            // The first child is converted before the second, and recursion depth follows the
            // depth of the context tree.
            IExpression firstExpression = Process(context.FirstExpressionContext);
            IExpression secondExpression = Process(context.SecondExpressionContext);
            return ExpressionEvaluator.Expressions.Expression.And(firstExpression, secondExpression);
        }

        private static IExpression ProcessOr(IOrExpressionContext context)
        {
            IExpression firstExpression = Process(context.FirstExpressionContext);
            IExpression secondExpression = Process(context.SecondExpressionContext);
            return ExpressionEvaluator.Expressions.Expression.Or(firstExpression, secondExpression);
        }

        private static IExpression ProcessNot(INotExpressionContext context)
        {
            return ExpressionEvaluator.Expressions.Expression.Not(Process(context.ExpressionContext));
        }

        private static IExpression ProcessBasic<T>(IBasicExpressionContext<T> context) where T: IComparable
        {
            // Storing the result on the context means the context and the rule share the same
            // expression instance.
            context.Expression = ExpressionEvaluator.Expressions.Expression.Basic<T>(context.Comparator, context.Comparand);
            return context.Expression;
        }

        private static IExpression ProcessBasicList<T>(IBasicListExpressionContext<T> context) where T: IComparable
        {
            context.Expression = ExpressionEvaluator.Expressions.Expression.BasicList<T>(context.Comparator, context.Comparand, context.AllValuesMustSatisfyExpression);
            return context.Expression;
        }
    }
}
