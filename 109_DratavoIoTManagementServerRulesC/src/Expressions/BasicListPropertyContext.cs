using System;

using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Basic expression context with a list that has a property and an entity context.
    /// </summary>
    /// <typeparam name="T">Type of comparands for the basic comparison.</typeparam>
    public class BasicListPropertyContext<T> : RuleEngine.RuleContext.Expressions.Basic.BasicListExpressionContext<T>, IBasicListPropertyContext<T> where T : IComparable
    {
        /// <summary>
        /// Entity context.
        /// </summary>
        public IEntityContext EntityContext { get; }

        /// <summary>
        /// Property. (e.g. name)
        /// </summary>
        public string Property { get; }

        /// <summary>
        /// Basic expression context with a list that has a property and an entity context.
        /// </summary>
        /// <param name="comparator">Type of basic comparison.</param>
        /// <param name="comparand">Comparand.</param>
        /// <param name="allValuesMustSatisfyExpression">If true, comparison specified in the comparator and comparand must be satisfied for all values. If false, at least one satisfaction will result in a true which is the default behavior.</param>
        /// <param name="property">Property. (e.g. name)</param>
        /// <param name="entityContext">Entity context.</param>
        public BasicListPropertyContext(BasicComparator comparator, T comparand, bool allValuesMustSatisfyExpression, string property, IEntityContext entityContext) : base(comparator, comparand, allValuesMustSatisfyExpression)
        {
            // The base constructor has already stored the comparator, the comparand and the
            // all-values flag. Only the property name and the entity scope are added here.
            // Together, Property and EntityContext satisfy IPropertyExpressionContext. Both are
            // get-only, so a rule's target is fixed once the context is built.
            Property = property;
            EntityContext = entityContext;
        }
    }
}
