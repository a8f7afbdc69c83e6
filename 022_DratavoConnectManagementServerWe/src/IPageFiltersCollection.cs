/*
 * Exposes page property filters as one enumerable sequence.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public interface IPageFiltersCollection
    {
        IEnumerable<PagePropertyFilter> GetFilters();
    }
}
