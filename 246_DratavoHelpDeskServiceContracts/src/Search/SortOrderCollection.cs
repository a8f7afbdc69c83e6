namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// A sort key of <typeparamref name="T"/>: a property and its direction.
    /// </summary>
    public class SortOrder<T>
    {
        public SortOrder(PropertyInfo property, ListSortDirection direction)
        {
            Property = property;
            Direction = direction;
        }

        public PropertyInfo Property { get; }

        public ListSortDirection Direction { get; }
    }

    /// <summary>
    /// The sort keys of a search, the first one first.
    /// </summary>
    public class SortOrderCollection<T> : List<SortOrder<T>>
    {
        /// <summary>
        /// The items ordered by the sort keys, the first key first.
        /// </summary>
        public IEnumerable<T> Sort(IEnumerable<T> items)
        {
            IOrderedEnumerable<T> sorted = null;
            foreach (var key in this)
            {
                var property = key.Property;
                Func<T, object> value = item => property.GetValue(item, null);
                sorted = key.Direction == ListSortDirection.Descending
                    ? (sorted == null ? items.OrderByDescending(value) : sorted.ThenByDescending(value))
                    : (sorted == null ? items.OrderBy(value) : sorted.ThenBy(value));
            }

            return sorted ?? items;
        }

        /// <summary>
        /// Whether a sort key is one of the properties (compared ignoring case).
        /// </summary>
        public bool ContainsAnyProperty(IEnumerable<string> propertyNames)
        {
            return propertyNames != null && this.Any(key => propertyNames.Contains(key.Property.Name, StringComparer.OrdinalIgnoreCase));
        }
    }
}
