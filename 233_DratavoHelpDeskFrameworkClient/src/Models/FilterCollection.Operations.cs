namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// How a property's value is compared with a condition's values.
    /// </summary>
    public enum FilterOperation
    {
        /// <summary>
        /// The value is one of the values.
        /// </summary>
        Equals
    }

    public partial class FilterCollection
    {
        /// <summary>
        /// Adds the condition that the property's value is one of the values.
        /// </summary>
        public void Add(string propertyName, IEnumerable<string> values, FilterOperation operation)
        {
            if (operation != FilterOperation.Equals)
            {
                throw new NotSupportedException("Unsupported filter operation: " + operation);
            }

            this[propertyName] = (values ?? Enumerable.Empty<string>()).ToList();
        }

        /// <summary>
        /// Whether a condition names one of the properties (compared ignoring case).
        /// </summary>
        public bool ContainsAnyPropertyExpression(IEnumerable<string> propertyNames)
        {
            return propertyNames != null && propertyNames.Any(ContainsKey);
        }
    }
}
