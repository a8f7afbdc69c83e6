/*
 * Filters, sorts and pages an in-memory sequence of T as described by an ItemsQuery. Subclasses
 * supply PropertySelector, which maps a property name to its value and serves both the JSON search
 * expressions and sorting, and IsSortPropertyValid. BuildEnumerable runs the filter, then the
 * PrePaginateCallback hook, then sorting and Skip/Take, and also counts the filtered set before
 * paging. ValidateQueryParameters checks the same query first. The filter deserializes Query
 * without catching errors, so malformed JSON only becomes an InvalidArgumentException if
 * validation ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public abstract class BaseEntityQueryBuilder<T>
    {
        protected readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().GetType());
        protected abstract object PropertySelector(T obj, string property);
        /// <summary>
        /// Receives the sort name already trimmed and lowercased by ValidateQueryParameters.
        /// </summary>
        protected abstract bool IsSortPropertyValid(string propertyLowercased);

        /// <summary>
        /// filteredItems is lazy and is enumerated twice, once by Count and once by paging, so the
        /// filter runs twice. With 30 of 50 items matching, Skip 20 and Take 10, the result is
        /// matches 21 to 30 and the count is 30.
        /// </summary>
        public (IEnumerable<T> filteredInMemoryData, int totalPageableAndFilterableCount) BuildEnumerable(IEnumerable<T> items, ItemsQuery itemsQuery)
        {
            var filteredItems = BuildFilteredEnumerable(items, itemsQuery);
            return (PaginateInternal(filteredItems, itemsQuery), filteredItems.Count());
        }

        protected virtual IEnumerable<T> BuildFilteredEnumerable(IEnumerable<T> items, ItemsQuery itemsQuery)
        {
            if (!string.IsNullOrWhiteSpace(itemsQuery.Query))
            {
                // A JSON null, or a document without expressions, yields null here and leaves the
                // items unfiltered.
                var searchPatternList = JsonSerializer.Deserialize<SearchQueryList>(itemsQuery.Query)?.Expressions;
                if (searchPatternList != null)
                {
                    foreach (var expr in searchPatternList)
                    {
                        // Each expression wraps the previous Where, so all expressions must hold
                        // (logical AND).
                        items = SearchQueryEnumerableBuilder.BuildWhereExpr(items, expr, PropertySelector);
                    }
                }
            }
            // The hook output is what both the total count and paging see.
            return PrePaginateCallback(items);
        }

        protected virtual IEnumerable<T> PaginateInternal(IEnumerable<T> filteredItems, ItemsQuery itemsQuery)
        {
            var items = filteredItems;
            if (!string.IsNullOrWhiteSpace(itemsQuery.SortProperty))
            {
                // Sorting uses SortProperty untrimmed and with its original casing, unlike
                // validation.
                items = itemsQuery.SortAsc
                    ? items.OrderBy(p => PropertySelector(p, itemsQuery.SortProperty))
                    : items.OrderByDescending(p => PropertySelector(p, itemsQuery.SortProperty));
            }
            // Take 0 yields nothing; a Skip past the end yields an empty page.
            return items.Skip(itemsQuery.Skip).Take(itemsQuery.Take);
        }

        protected virtual IEnumerable<T> PrePaginateCallback(IEnumerable<T> filteredItems)
        {
            return filteredItems;
        }

        public void ValidateQueryParameters(ItemsQuery query)
        {
            // Zero is accepted for both Skip and Take; only negative values are rejected.
            if (query.Skip < 0) throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, "Skip");
            if (query.Take < 0) throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, "Take");
            if (!string.IsNullOrEmpty(query.SortProperty) && !IsSortPropertyValid(query.SortProperty.Trim().ToLowerInvariant()))
                throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, "SortProperty");

            if (!string.IsNullOrWhiteSpace(query.Query))
            {
                try
                {
                    // The parsed result is discarded; the call only detects malformed JSON, and
                    // any exception becomes an InvalidArgumentException.
                    var searchPatternList = JsonSerializer.Deserialize<SearchQueryList>(query.Query);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Cannot parse search query");
                    throw new InvalidArgumentException(ErrorCode.InvalidQueryParamter, "Query");
                }
            }
        }
    }
}
