/*
 * Holds one page of items together with the total item count across all pages.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Utilities.Pagination
{
    public class PaginatedItems<T>     
    {
        public IList<T> Items { get; set; }
        public int TotalCount { get; set; }
    }
}
