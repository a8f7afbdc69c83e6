/*
 * Runs the same filter and paging as BuildEnumerable but maps each paged item to TOut through
 * Convert, so only the page is converted while the total still counts all filtered TIn items.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public abstract class BaseEntityQueryBuilderConverter<TIn, TOut>: BaseEntityQueryBuilder<TIn>
    {
        protected abstract TOut Convert(TIn obj);

        public (IEnumerable<TOut> items, int total) BuildConvertedEnumerable(IEnumerable<TIn> items, ItemsQuery itemsQuery)
        {
            var filteredItems = BuildFilteredEnumerable(items, itemsQuery);
            return (
                PaginateInternal(filteredItems, itemsQuery).Select(x => Convert(x)),
                filteredItems.Count()
            );
        }
    }
}
