namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    using System.Collections.Generic;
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
    }
}
