using System;

using Dratavo.ExpressionFilters.Filter.Expression;

namespace Dratavo.ExpressionFilters.Filter
{
    /// <summary>
    /// Filter containing the text representation and the filter expression itself.
    /// </summary>
    public sealed class Filter
    {
        /// <summary>
        /// Both parts are required; a null text or a null expression throws, so a constructed
        /// filter always carries both.
        /// </summary>
        public Filter(String filter, IFilterExpression expression)
        {
            Text = filter ?? throw new ArgumentNullException(nameof(filter));
            Expression = expression ?? throw new ArgumentNullException(nameof(expression));
        }

        /// <summary>
        /// Text representation of the filter.
        /// </summary>
        public String Text { get; }

        /// <summary>
        /// Filter expression.
        /// </summary>
        public IFilterExpression Expression { get; }
    }
}
