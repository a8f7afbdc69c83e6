namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Filter values by property name, not yet bound to a model type (see <see cref="FilterCollection{T}"/>).
    /// </summary>
    public partial class FilterCollection : Dictionary<string, IEnumerable<string>>
    {
        public FilterCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public FilterCollection(IDictionary<string, IEnumerable<string>> filters)
            : base(filters, StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
