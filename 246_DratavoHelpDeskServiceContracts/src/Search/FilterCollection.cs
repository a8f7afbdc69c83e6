namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    using System.Collections.Generic;

    /// <summary>
    /// Search filters on the properties of <typeparamref name="T"/>: the accepted values by property name.
    /// </summary>
    public class FilterCollection<T> : Dictionary<string, IEnumerable<string>>
    {
        public FilterCollection()
        {
        }

        public FilterCollection(IDictionary<string, IEnumerable<string>> filters) : base(filters)
        {
        }
    }
}
