/*
 * Groups paging filters by the first segment of their property path, so callers can take out the
 * filters for one property at a time, matched without regard to case, and then read whatever is
 * left through TheRestfilters. Filters whose path is null or empty are dropped at construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.WebEntities.Pagination
{
	public class PageGroupedFiltersCollection
	{
		public IEnumerable<PagePropertyFilter> TheRestfilters
		{
			get
			{
				return this.groupedFilters.SelectMany(x => x.Value).ToList();
			}
		}

		private Dictionary<string, List<PagePropertyFilter>> groupedFilters;

		public PageGroupedFiltersCollection(IPageFiltersCollection collection) : this(collection?.GetFilters())
		{
		}

		public PageGroupedFiltersCollection(IEnumerable<PagePropertyFilter> filters)
		{
			if (filters == null)
			{
				this.groupedFilters = new Dictionary<string, List<PagePropertyFilter>>();
				return;
			}

			// Keys keep their original case, so "Name" and "name" form two groups; the
			// case-insensitive lookups below remove both together.
			this.groupedFilters = filters.Where(x => x.Path != null && x.Path.Any()).GroupBy(x => x.Path[0]).ToDictionary(k => k.Key, v => v.ToList());
		}

		public IEnumerable<PagePropertyFilter> GetFiltersAndRemove(string key)
		{
			var removedPairs = this.groupedFilters.Where(x => string.Compare(x.Key, key, ignoreCase: true) == 0).ToList();
			foreach (var pair in removedPairs)
			{
				this.groupedFilters.Remove(pair.Key);
			}

			return removedPairs.SelectMany(x => x.Value).ToList();
		}

		public IEnumerable<PagePropertyFilter> GetFiltersForSubItemAndRemove(string key)
		{
			var removedPairs = this.groupedFilters.Where(x => string.Compare(x.Key, key, ignoreCase: true) == 0).ToList();
			foreach (var pair in removedPairs)
			{
				this.groupedFilters.Remove(pair.Key);
			}

			// Drops the first path segment: ["Device","Name"] taken with key "device" comes back
			// as ["Name"].
			return removedPairs.SelectMany(x => x.Value.Select(filter => new PagePropertyFilter(filter.Path.Skip(1).ToArray(), filter.Value, filter.operation))).ToList();
		}
	}
}
