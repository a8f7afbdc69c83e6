/*
 * Pairs a list of items with a separate total count, for paged results.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Utilities.Pagination
{
    public class PaginatedItems<T>
    {
        public IList<T> Items { get; set; }

        public int TotalCount { get; set; }
    }
}
