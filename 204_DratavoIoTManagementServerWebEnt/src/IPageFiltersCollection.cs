/*
 * Supplies the property filters to apply to a page of results.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public interface IPageFiltersCollection
    {
        IEnumerable<PagePropertyFilter> GetFilters();
    }
}
