namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One condition of a filter: a property's accepted values, or two conditions joined by an operator.
    /// </summary>
    public interface IFilterExpression
    {
        /// <summary>
        /// The condition as text, for logs.
        /// </summary>
        string ToFilterString();
    }

    /// <summary>
    /// The property's value is one of <see cref="Values"/> (the condition a <see cref="FilterCollection"/> entry holds).
    /// </summary>
    public class PropertyExpression : IFilterExpression
    {
        public PropertyExpression(string propertyName, IEnumerable<string> values, FilterOperation operation = FilterOperation.Equals)
        {
            PropertyName = propertyName;
            Values = values;
            Operation = operation;
        }

        public string PropertyName { get; }

        public IEnumerable<string> Values { get; }

        /// <summary>
        /// How the value is compared.
        /// </summary>
        public FilterOperation Operation { get; }

        public string ToFilterString()
        {
            return PropertyName + " " + Operation + " " + string.Join(",", Values ?? Enumerable.Empty<string>());
        }
    }

    /// <summary>
    /// Two conditions joined by <see cref="FilterOperator"/>.
    /// </summary>
    public class OperatorExpression : IFilterExpression
    {
        public string FilterOperator { get; set; }

        public IFilterExpression LeftExpression { get; set; }

        public IFilterExpression RightExpression { get; set; }

        public string ToFilterString()
        {
            return "(" + LeftExpression?.ToFilterString() + " " + FilterOperator + " " + RightExpression?.ToFilterString() + ")";
        }
    }

    public partial class FilterCollection
    {
        /// <summary>
        /// The entries as property conditions.
        /// </summary>
        public IEnumerable<IFilterExpression> Expressions
        {
            get { return this.Select(filter => new PropertyExpression(filter.Key, filter.Value)); }
        }

        /// <summary>
        /// Adds a property condition; the entries are all required, so an "and" of conditions adds both. Other
        /// conditions cannot be held by the collection.
        /// </summary>
        public void Add(IFilterExpression expression)
        {
            var property = expression as PropertyExpression;
            var joined = expression as OperatorExpression;
            if (property != null)
            {
                Add(property.PropertyName, property.Values, property.Operation);
            }
            else if (joined != null && string.Equals(joined.FilterOperator, "and", StringComparison.OrdinalIgnoreCase))
            {
                Add(joined.LeftExpression);
                Add(joined.RightExpression);
            }
            else
            {
                throw new NotSupportedException("Unsupported filter expression: " + (expression == null ? "null" : expression.ToFilterString()));
            }
        }
    }
}
