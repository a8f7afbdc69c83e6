using System;

using Dratavo.IoT.ManagementServer.Rules.Context.Entities;
using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Basic expression context with a comparand and entity context.
    /// </summary>
    /// <typeparam name="T">Type of comparands for the basic comparison.</typeparam>
    public class BasicPropertyContext<T> : RuleEngine.RuleContext.Expressions.Basic.BasicExpressionContext<T>, IBasicPropertyContext<T> where T : IComparable
    {
        /// <summary>
        /// Property. (e.g. name)
        /// </summary>
        public string Property { get; }
        
        /// <summary>
        /// Entity context.
        /// </summary>
        public IEntityContext EntityContext { get; }

        /// <summary>
        /// Basic expression context with a comparand and entity context.
        /// </summary>
        /// <param name="comparator">Type of basic comparison.</param>
        /// <param name="comparand">Comparand.</param>
        /// <param name="property">Property. (e.g. name)</param>
        /// <param name="entityContext">Entity context.</param>
        public BasicPropertyContext(BasicComparator comparator, T comparand, string property, IEntityContext entityContext) : base(comparator, comparand)
        {
            // The base constructor has already stored the comparator and the single comparand.
            // This adds the property name and the entity whose property is compared, which
            // together satisfy IPropertyExpressionContext. Neither can change after construction.
            Property = property;
            EntityContext = entityContext;
        }
    }
}
