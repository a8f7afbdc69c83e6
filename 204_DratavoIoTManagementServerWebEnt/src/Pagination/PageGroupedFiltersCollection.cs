/*
 * Buckets filters by their first path segment so that callers can take out the groups they handle
 * by name and then read whatever is left.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Pagination
{
    using System.Collections.Generic;
    using System.Linq;

    public class PageGroupedFiltersCollection
    {
        /// <summary>
        /// Built fresh on each read from the groups not yet removed.
        /// </summary>
        public IEnumerable<PagePropertyFilter> TheRestfilters { get { return groupedFilters.SelectMany(x => x.Value).ToList(); } }

        public PageGroupedFiltersCollection(IPageFiltersCollection collection)
        {
            var filters = collection?.GetFilters();

            if (filters == null)
            {
                groupedFilters =
                    new Dictionary<string, List<PagePropertyFilter>>();
                return;
            }

            // Null or empty paths are dropped, and the keys are case-sensitive, so "Name" and
            // "name" become separate groups.
            groupedFilters = filters.Where(x => x.Path != null && x.Path.Any())
                               .GroupBy(x => x.Path[0])
                               .ToDictionary(k => k.Key, v => v.ToList());           
        }

        public IEnumerable<PagePropertyFilter> GetFiltersAndRemove(string key)
        {
            // Matching ignores case, so the key "name" removes and returns both the "Name" and
            // "name" groups; an unknown key returns an empty list.
            var result =
                groupedFilters.Where(x => string.Compare(x.Key, key, true) == 0).ToList();

            foreach (var kv in result)
            {
                groupedFilters.Remove(kv.Key);
            }

            return result.SelectMany(x=>x.Value).ToList();
        }

        private Dictionary<string, List<PagePropertyFilter>> groupedFilters;
    }
}
