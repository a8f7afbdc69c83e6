namespace Dratavo.HelpDesk.Service.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// Query values as the services' model binders read them: lists comma-separated, filters one parameter per
    /// property, sort keys "-name" for descending; every value escaped.
    /// </summary>
    internal static class QueryParameters
    {
        public static void AddCsv(IDictionary<string, object> parms, string name, IEnumerable values)
        {
            if (values != null)
            {
                // Values are formatted with the invariant culture, joined, then escaped as a
                // whole, so the commas are escaped too. For example, [1.5, 2] gives "1.5%2C2".
                parms[name] = Escape(string.Join(",", values.Cast<object>().Select(value => Convert.ToString(value, CultureInfo.InvariantCulture))));
            }
        }

        public static void AddText(IDictionary<string, object> parms, string name, string value)
        {
            if (value != null)
            {
                parms[name] = Escape(value);
            }
        }

        public static void AddFilter(IDictionary<string, object> parms, FilterCollection filter)
        {
            // A null filter adds nothing. A key with null values still sends the key with an empty
            // value.
            foreach (var entry in filter ?? new FilterCollection())
            {
                AddCsv(parms, entry.Key, entry.Value ?? Enumerable.Empty<string>());
            }
        }

        public static void AddOrder<T>(IDictionary<string, object> parms, Contracts.Search.SortOrderCollection<T> order)
        {
            if (order != null && order.Count > 0)
            {
                // Descending keys get a "-" prefix. For example, Name descending then Id ascending
                // gives "-Name,Id" before escaping. A null or empty order adds nothing.
                AddCsv(parms, "order", order.Select(key => (key.Direction == System.ComponentModel.ListSortDirection.Descending ? "-" : string.Empty) + key.Property.Name));
            }
        }

        private static string Escape(string value) => Uri.EscapeDataString(value);
    }
}
