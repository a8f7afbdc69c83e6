using System;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Binary;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Unary;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Logic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions
{
    /// <summary>
    /// Represents an expression that will have a value of True, False, or Unknown.
    /// </summary>
    public abstract class Expression : IExpression
    {
        /// <inheritdoc />
        public abstract TernaryLogic Evaluate();

        /// <inheritdoc />
        public event EventHandler ExpressionUpdated;

        /// <summary>
        /// Creates an 'And' Expression from two other expressions.
        /// </summary>
        public static IAndExpression And(IExpression expr1, IExpression expr2)
        {
            // Both children are subscribed to at construction, so the result raises
            // ExpressionUpdated whenever either child updates.
            return new AndExpression(expr1, expr2);
        }

        /// <summary>
        /// Creates an 'Or' Expression from two other expressions.
        /// </summary>
        public static IOrExpression Or(IExpression expr1, IExpression expr2)
        {
            return new OrExpression(expr1, expr2);
        }

        /// <summary>
        /// Creates a 'Not' expression from an existing expression.
        /// </summary>
        public static INotExpression Not(IExpression expr)
        {
            return new NotExpression(expr);
        }

        /// <summary>
        /// Creates a single value Basic Expression comparison.
        /// </summary>
        public static IBasicSingularExpression<T> Basic<T>(BasicComparator comparator, T comparand) where T : IComparable
        {
            return new BasicSingularExpression<T>(comparator, comparand);
        }

        /// <summary>
        /// Creates a list value Basic Expression comparison.
        /// </summary>
        public static IBasicListExpression<T> BasicList<T>(BasicComparator comparator, T comparand, bool allValuesMustSatisfyExpression) where T : IComparable
        {
            // When allValuesMustSatisfyExpression is true the per-value results are combined with
            // And; when false, with Or.
            return new BasicListExpression<T>(comparator, comparand, allValuesMustSatisfyExpression);
        }

        /// <summary>
        /// Raised with this expression as sender; the null check lets it run when nothing is
        /// subscribed.
        /// </summary>
        protected void OnExpressionUpdated(EventArgs eventArgs)
        {
            ExpressionUpdated?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Has the EventHandler signature so composite expressions can subscribe it to their
        /// children. It re-raises with this as sender, so one leaf update bubbles up through every
        /// ancestor.
        /// </summary>
        protected void ExpressionUpdate(object sender, EventArgs eventArgs)
        {
            OnExpressionUpdated(EventArgs.Empty);
        }
    }
}
