/*
 * Filters, sorts and pages an in-memory sequence for a listing request described by ItemsQuery.
 * BuildEnumerable deserializes the JSON search query and applies each expression through
 * SearchQueryEnumerableBuilder, using the subclass's PropertySelector to read fields. It then lets
 * PrePaginateCallback adjust the filtered list, and finally sorts and takes one page.
 * ValidateQueryParameters checks the same ItemsQuery up front and turns bad paging, sort or JSON
 * input into InvalidArgumentException; BuildEnumerable does no such checks itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

public abstract class BaseEntityQueryBuilder<T>
{
    protected readonly ILogger Log = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.GetType());

    /// <summary>
    /// Returns the requested page together with the count of all items that passed filtering and
    /// the callback, so the caller can report a total. Expressions are chained, so an item must
    /// satisfy every one of them; the filters are lazy and only run at the ToList call.
    /// </summary>
    public (IEnumerable<T>, int) BuildEnumerable(IEnumerable<T> items, ItemsQuery itemsQuery)
    {
        if (!string.IsNullOrWhiteSpace(itemsQuery.Query))
        {
            var searchQueryList = JsonSerializer.Deserialize<SearchQueryList>(itemsQuery.Query);

            if (searchQueryList?.Expressions is not null)
            {
                foreach (var item in searchQueryList.Expressions)
                {
                    items = SearchQueryEnumerableBuilder.BuildWhereExpr(items, item, PropertySelector);
                }
            }
        }

        var list = PrePaginateCallback(items.ToList());

        var query = list.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(itemsQuery.SortProperty))
        {
            // The raw SortProperty is handed to PropertySelector, whereas validation checks a
            // trimmed, lowercased copy of it.
            query = itemsQuery.SortAsc ? query.OrderBy(p => PropertySelector(p, itemsQuery.SortProperty)) : query.OrderByDescending(p => PropertySelector(p, itemsQuery.SortProperty));
        }

        // For example, Skip 20 and Take 10 over 35 filtered items yield items 21 to 30 and a count
        // of 35.
        return (query.Skip(itemsQuery.Skip).Take(itemsQuery.Take), list.Count);
    }

    /// <summary>
    ///     This method allows to add filtering to the query.
    /// </summary>
    protected virtual List<T> PrePaginateCallback(List<T> filteredItems)
    {
        return filteredItems;
    }

    protected abstract object PropertySelector(T obj, string property);

    protected abstract bool IsSortPropertyValid(string propertyLowercased);

    public void ValidateQueryParameters(ItemsQuery query)
    {
        if (query.Skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidArgumentForPaginatingSkip, "Skip");
        }

        if (query.Take < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidArgumentForPaginatingTake, "Take");
        }

        if (!string.IsNullOrEmpty(query.SortProperty) && !IsSortPropertyValid(query.SortProperty.Trim().ToLowerInvariant()))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidArgumentForSortProperty, "SortProperty");
        }

        if (!string.IsNullOrWhiteSpace(query.Query))
        {
            try
            {
                JsonSerializer.Deserialize<SearchQueryList>(query.Query);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot parse search query");
                throw new InvalidArgumentException(ErrorCode.InvalidSearchQuery, "Query");
            }
        }
    }
}
