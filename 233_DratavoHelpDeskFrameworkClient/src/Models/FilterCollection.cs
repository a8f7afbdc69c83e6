namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Search filters on the properties of <typeparamref name="T"/>: the accepted values by property name.
    /// </summary>
    public class FilterCollection<T> : FilterCollection
    {
        public FilterCollection()
        {
        }

        public FilterCollection(IDictionary<string, IEnumerable<string>> filters) : base(filters)
        {
        }

        /// <summary>
        /// An item passes when, for every filtered property, its value is one of the accepted values (compared as text, ignoring case).
        /// </summary>
        public Func<T, bool> GetLambdaFunction()
        {
            var checks = this.Select(filter => new
            {
                Property = typeof(T).GetProperty(filter.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase),
                Values = new HashSet<string>(filter.Value ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase)
            }).ToList();
            var unknown = checks.FirstOrDefault(check => check.Property == null);
            if (unknown != null)
            {
                throw new ArgumentException("Unknown filter property of " + typeof(T).Name);
            }
            return item => checks.All(check =>
            {
                var value = check.Property.GetValue(item, null);
                return check.Values.Contains(value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            });
        }
    }
}
