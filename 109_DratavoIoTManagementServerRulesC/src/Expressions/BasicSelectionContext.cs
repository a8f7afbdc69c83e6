using System;

using Dratavo.IoT.RuleEngine.ExpressionEvaluator.Comparators;

namespace Dratavo.IoT.ManagementServer.Rules.Context.Expressions
{
    /// <summary>
    /// Basic expression context with a comparand and selection context.
    /// </summary>
    /// <typeparam name="T">Type of comparands for the basic comparison.</typeparam>
    public class BasicSelectionContext<T> : RuleEngine.RuleContext.Expressions.Basic.BasicExpressionContext<T>, IBasicSelectionContext<T> where T : IComparable
    {
        /// <summary>
        /// Property. (e.g. name)
        /// </summary>
        public string Property { get; }

        /// <summary>
        /// Basic expression context with a comparand and selection context.
        /// </summary>
        /// <param name="comparator">Type of basic comparison.</param>
        /// <param name="comparand">Comparand.</param>
        /// <param name="property">Property. (e.g. name)</param>
        public BasicSelectionContext(BasicComparator comparator, T comparand, string property) : base(comparator, comparand)
        {
            // Unlike BasicPropertyContext, this type holds no entity context; only the property
            // name is kept. The comparator and comparand are stored by the base constructor.
            Property = property;
        }
    }
}
