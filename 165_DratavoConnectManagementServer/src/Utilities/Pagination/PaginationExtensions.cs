using System.Linq.Expressions;
using System.Reflection;

using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Utilities.Pagination;

/// <summary>
/// Helper class to provide an easy way to `Paginate` IQueryables.
/// </summary>
public static class PaginationExtensions
{
    /// <summary>
    /// Applies each filter in turn, so the results must match all of them. Filters whose Path is
    /// null are skipped here rather than rejected.
    /// </summary>
    public static IQueryable<TEntity> Filter<TEntity>(this IQueryable<TEntity> query,
        IEnumerable<PagePropertyFilter> filters)
    {
        foreach (var filter in filters)
        {
            if (filter.Path is not null)
            {
                query = query.Filter(filter);
            }
        }

        return query;
    }

    /// <summary>
    /// Applies the filters of the collection; a null collection filters nothing.
    /// </summary>
    public static IQueryable<TEntity> Filter<TEntity>(this IQueryable<TEntity> query,
        IPageFiltersCollection filters)
    {
        return query.Filter(filters?.GetFilters() ?? []);
    }

    /// <summary>
    /// Builds a Where clause from a property path such as ["Device", "Name"], matched
    /// case-insensitively at each step. An unknown property name yields an empty result rather than
    /// an error.
    /// </summary>
    public static IQueryable<TEntity> Filter<TEntity>(this IQueryable<TEntity> query, PagePropertyFilter filter)
    {
        var entityType = typeof(TEntity);
        if (filter.Path is null)
        {
            throw new ArgumentException("Path is not specified");
        }

        var path = filter.Path;

        // Only public properties are matched, so a client filter stays within the public entity
        // shape.
        var member = entityType.GetProperty(path[0],
            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
        if (member is null)
        {
            //The property specified in the filter does not exist...treat as a no-match.
            return query.Where(_ => false);
        }

        var xp = Expression.Parameter(entityType, "p");
        var me = Expression.MakeMemberAccess(xp, member);

        // Walks the rest of the path one property at a time, so "Owner.Name" becomes p.Owner.Name.
        foreach (var part in path.Skip(1))
        {
            member = member.PropertyType.GetProperty(part,
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
            if (member is null)
            {
                //The property specified in the filter does not exist...treat as a no-match.
                return query.Where(_ => false);
            }

            me = Expression.MakeMemberAccess(me, member);
        }

        // Convert parameters from string to the type of property they're compared to
        var filterValue = Expression.Constant(filter.Value);
        var taregetType = member.PropertyType;
        var convertedFilterValue = Expression.Convert(filterValue, taregetType);
        Expression expression;

        switch (filter.operation)
        {
            case PageFilterOperation.Equal:
                // A string value turns Equal into a substring match, so "abc" matches "xabcx".
                // This needs the target property to be a string that has a Contains(string)
                // method.
                if (filter.Value is string)
                {
                    var mc = Expression.Call(me, me.Type.GetMethod("Contains", new[] { typeof(string) }),
                        convertedFilterValue);
                    expression = mc;
                }
                else
                {
                    expression = Expression.Equal(me, convertedFilterValue);
                }

                break;
            case PageFilterOperation.GreaterThan:
                expression = Expression.GreaterThan(me, convertedFilterValue);
                break;
            case PageFilterOperation.GreaterThanOrEqual:
                expression = Expression.GreaterThanOrEqual(me, convertedFilterValue);
                break;
            case PageFilterOperation.LessThan:
                expression = Expression.LessThan(me, convertedFilterValue);
                break;
            case PageFilterOperation.LessThanOrEqual:
                expression = Expression.LessThanOrEqual(me, convertedFilterValue);
                break;
            case PageFilterOperation.NotEqual:
                expression = Expression.NotEqual(me, convertedFilterValue);
                break;
            default:
                throw new ArgumentException($"Unknown operation type: {filter.operation}");
        }

        var lambda = Expression.Lambda(expression, xp);
        // Where is called through the expression tree rather than by a typed call, because the
        // lambda's parameter type is only known at runtime.
        var mce = Expression.Call(typeof(Queryable), "Where", new[] { query.ElementType }, query.Expression,
            Expression.Quote(lambda));
        query = query.Provider.CreateQuery<TEntity>(mce);
        return query;
    }

    /// <summary>
    /// Paginates the query based on the specifed 'skip' and 'take' amounts (pass in 0 for both parameters to avoid
    /// paging and return everything.
    /// </summary>
    /// <typeparam name="T">Entity</typeparam>
    /// <param name="set">The set to be constrained</param>
    /// <param name="skip">The number to skip</param>
    /// <param name="take">The number to take</param>
    /// <param name="filterQuery">An optional query to filter with</param>
    /// <param name="sortProperty">The name of the property to sort on</param>
    /// <param name="sortAsc">Whether to sort ascending or not</param>
    /// <param name="isChildRequired">Whether to sort on child attributes or not</param>
    /// <param name="childPostFix">The child attribute parent type</param>
    /// <returns>A `PaginatedItems` instance that wraps the `List<T></returns>
    public static PaginatedItems<T> Paginate<T>(this IQueryable<T> set, int skip = 0, int take = 0,
        Expression<Func<T, bool>>? filterQuery = null, string? sortProperty = null, bool sortAsc = true, bool isChildRequired = false, string? childPostFix = null)
            where T : class, IDatabaseEntity
    {
        // Without a sort property the results fall back to ordering by Id, so paging stays stable.
        var (sorted, totalItems) =
            BuildQueryDatabaseEntity(set, skip, take, filterQuery, sortProperty, sortAsc, isChildRequired, childPostFix);
        return new PaginatedItems<T> { Items = sorted.ToList(), TotalCount = totalItems };
    }

    /// <summary>
    /// <inheritdoc cref="Paginate{T}(IQueryable{T},int,int,System.Linq.Expressions.Expression{System.Func{T,bool}}?,string?,bool,bool,string?)"/>
    /// </summary>
    /// <param name="orderByExpression">Entity sort expression</param>
    public static PaginatedItems<T> Paginate<T, TOrderBy>(this IQueryable<T> set, int skip = 0, int take = 0,
        Expression<Func<T, bool>>? filterQuery = null, Expression<Func<T, TOrderBy>>? orderByExpression = null, string? sortProperty = null, bool sortAsc = true, bool isChildRequired = false, string? childPostFix = null)
            where T : class, IDatabaseEntity
    {
        // The single child postfix is wrapped in an array to become the sort property path.
        var (sorted, totalItems) = BuildQuery(set, skip, take, filterQuery, orderByExpression, sortProperty, sortAsc,
             isChildRequired, new[] { childPostFix });
        return new PaginatedItems<T> { Items = sorted.ToList(), TotalCount = totalItems };
    }

    /// <summary>
    /// <inheritdoc cref="Paginate{T}(IQueryable{T},int,int,System.Linq.Expressions.Expression{System.Func{T,bool}}?,string?,bool,bool,string?)"/>
    /// <br/>This overload supports sort properties on child attributes.
    /// </summary>
    public static async Task<PaginatedItems<T>> PaginateAsync<T>(this IQueryable<T> set, PageOptions pageOptions, Expression<Func<T, bool>>? filterQuery = null)
            where T : class, IDatabaseEntity
    {
        // A non-null SortPropertyPath switches sorting to a nested path that starts at
        // SortProperty.
        var isSortPropertyPathRequired = pageOptions.SortPropertyPath is not null;
        var sortPropertyPath = isSortPropertyPathRequired ? pageOptions.SortPropertyPath : null;
        var (sorted, totalItems) =
            BuildQueryDatabaseEntity(set, pageOptions.Skip, pageOptions.Take, filterQuery, pageOptions.SortProperty,
            pageOptions.SortAsc, isSortPropertyPathRequired, sortPropertyPath);
        return new PaginatedItems<T> { Items = sorted.ToList(), TotalCount = totalItems };
    }

    /// <summary>
    /// <inheritdoc cref="PaginateAsync{T}(IQueryable{T},int,int,System.Linq.Expressions.Expression{System.Func{T,bool}}?,string?,bool,bool,string?)"/>
    /// <br/>This overload supports sort properties on child attributes.
    /// </summary>
    public static async Task<PaginatedItems<T>> PaginateAsync<T, TOrderBy>(this IQueryable<T> set, Expression<Func<T, TOrderBy>>? orderByExpression, PageOptions pageOptions, Expression<Func<T, bool>>? filterQuery = null)
            where T : class
    {
        var isSortPropertyPathRequired = pageOptions.SortPropertyPath is not null;
        var sortPropertyPath = isSortPropertyPathRequired ? pageOptions.SortPropertyPath : null;
        // Only this overload passes CoalesceDefaultValue, so nulls in the sort key are replaced
        // only through it.
        var (sorted, totalItems) = BuildQuery(set, pageOptions.Skip, pageOptions.Take, filterQuery, orderByExpression, pageOptions.SortProperty, pageOptions.SortAsc, isSortPropertyPathRequired, sortPropertyPath, pageOptions.CoalesceDefaultValue);
        return new PaginatedItems<T> { Items = sorted.ToList(), TotalCount = totalItems };
    }

    /// <summary>
    /// <inheritdoc cref="Paginate{T}(IQueryable{T},int,int,System.Linq.Expressions.Expression{System.Func{T,bool}}?,string?,bool,bool,string?)"/>
    /// </summary>
    public static async Task<PaginatedItems<T>> PaginateAsync<T>(this IQueryable<T> set, int skip = 0, int take = 0,
        Expression<Func<T, bool>>? filterQuery = null, string? sortProperty = null, bool sortAsc = true, bool isChildRequired = false, string? childPostFix = null)
            where T : class, IDatabaseEntity
    {
        var (sorted, totalItems) =
         BuildQueryDatabaseEntity(set, skip, take, filterQuery, sortProperty, sortAsc, isChildRequired, childPostFix);
        return new PaginatedItems<T> { Items = sorted.ToList(), TotalCount = totalItems };
    }

    /// <summary>
    /// Builds a lambda x =&gt; x.Id through the IDatabaseEntity getter. T may implement Id in its
    /// own way, so the getter of the interface is used.
    /// </summary>
    private static (IQueryable<T> sorted, int count) BuildQueryDatabaseEntity<T>(IQueryable<T> query, int skip, int take,
        Expression<Func<T, bool>>? filterQuery, string? sortProperty, bool sortAsc, bool isSortPropertyPathRequired,
        params string?[] childPostFixes) where T : class, IDatabaseEntity
    {
        var entityType = typeof(T);
        var idParameter = Expression.Parameter(entityType, "x");
        var idExpression = Expression.Property(idParameter, typeof(IDatabaseEntity).GetMethod("get_Id")!);
        Expression<Func<T, int>> orderByExpression = Expression.Lambda<Func<T, int>>(idExpression, idParameter);

        return BuildQuery(query, skip, take, filterQuery, orderByExpression, sortProperty, sortAsc,
            isSortPropertyPathRequired, childPostFixes);
    }

    private static (IQueryable<T> sorted, int count) BuildQuery<T, TOrderBy>(IQueryable<T> query, int skip, int take,
            Expression<Func<T, bool>>? filterQuery, Expression<Func<T, TOrderBy>>? orderByExpression, string? sortProperty, bool sortAsc,
            bool isSortPropertyPathRequired, string?[] sortPropertyPath, string? coalesceDefaultValue = null)
            where T : class
    {
        if (filterQuery is not null)
        {
            query = query.Where(filterQuery);
        }

        // Counts after filtering but before Skip and Take, so TotalCount is the size of the whole
        // filtered set and not of one page.
        var totalItems = query.Count();

        var sorted = query.OrderBy(sortProperty!, sortAsc, isSortPropertyPathRequired, sortPropertyPath!, coalesceDefaultValue);
        // OrderBy returns null when the sort property is missing, unknown or fails to build. In
        // that case the order comes from the fallback expression in the same direction.
        sorted ??= sortAsc ? query.OrderBy(orderByExpression!) : query.OrderByDescending(orderByExpression!);

        // Zero for both Skip and Take means no paging: every sorted row is returned. This check
        // comes before validation, so 0 and 0 never throws.
        if (skip is 0 && take is 0)
        {
            return (sorted, totalItems);
        }

        // Any other combination must have Skip of at least 0 and Take of at least 1. For example,
        // Skip 5 with Take 0 throws.
        if (skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, nameof(skip));
        }

        if (take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(take));
        }

        query = sorted.Skip(skip)
            .Take(take);

        return (query, totalItems);
    }

    /// <summary>
    /// Sorts the elements of a sequence in ascending or descending order according to a key.
    /// </summary>
    /// <typeparam name="TEntity">Entity type</typeparam>
    /// <param name="source">Query to order</param>
    /// <param name="orderByProperty">Property to sort on</param>
    /// <param name="asc">Whether to sort in ascending order or not</param>
    /// <param name="isSortPropertyPathRequired">Whether is sort paramter child attribute</param>
    /// <param name="sortPropertyPath">Child attribute types</param>
    /// <param name="coalesceDefaultValue">The value to use if the sortProperty value is null</param>
    /// <returns>An `IOrderedQueryable<TEntity>` whose elements are sorted according to a key.</returns>
    private static IQueryable<TEntity>? OrderBy<TEntity>(this IQueryable<TEntity> source, string orderByProperty, bool asc,
        bool isSortPropertyPathRequired, IReadOnlyList<string?> sortPropertyPath, string? coalesceDefaultValue = null)
    {
        // Returns null instead of throwing whenever the sort cannot be built, including on any
        // exception, so callers can fall back to a default order.
        var command = asc ? "OrderBy" : "OrderByDescending";
        var type = typeof(TEntity);

        try
        {
            if (isSortPropertyPathRequired)
            {
                if (sortPropertyPath is null || sortPropertyPath.Count <= 0)  // nothing to sort after, ignore
                {
                    return null;
                }

                // SortProperty becomes the first segment of the nested path. For example, "Owner"
                // followed by ["Name"] sorts by p.Owner.Name.
                var translatedPropertyPath = new List<string?>(sortPropertyPath.Count + 1)
                {
                    orderByProperty
                };
                translatedPropertyPath.AddRange(sortPropertyPath);
                sortPropertyPath = translatedPropertyPath;
            }
            else
            {
                if (string.IsNullOrEmpty(orderByProperty))
                {
                    return null;
                }

                sortPropertyPath = new[] { orderByProperty };
            }

            var property = type.GetProperty(sortPropertyPath[0]!,
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property is null)
            {
                return null;
            }

            //This delegate allows us to build an expression like this.
            //We have to do this dynamically like this because to call OrderBy(), we need a 'key selector' that
            //takes an expression that is provided at runtime, so we can't supply it directly.
            //This is affectively doing 'query.OrderBy(x => x.AssetTags.Name)' but with any number of properties,
            //e.g. 'query.OrderBy(x => x.Property.SubProperty.SubSubProperty...)'.

            var xp = Expression.Parameter(type, "p");
            var me = Expression.MakeMemberAccess(xp, property);

            foreach (var part in sortPropertyPath.Skip(1))
            {
                property = property.PropertyType.GetProperty(part!,
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property is null)
                {
                    return null;
                }

                me = Expression.MakeMemberAccess(me, property);
            }

            LambdaExpression? xpr = null;
            // Coalesce with a string constant only builds when the final property is a reference
            // or nullable type compatible with string. Otherwise it throws, and the catch turns
            // that into null.
            if (!string.IsNullOrEmpty(coalesceDefaultValue))
            {
                var coalesceValue = Expression.Constant(coalesceDefaultValue, typeof(string));
                xpr = Expression.Lambda(Expression.Coalesce(me, coalesceValue), xp);
            }
            else
            {
                xpr = Expression.Lambda(me, xp);
            }

            // The key type passed is the type of the last property on the path, so the generic
            // OrderBy matches the lambda's return type.
            var orderByCall = Expression.Call(typeof(Queryable), command, new[] { type, property.PropertyType },
                source.Expression, Expression.Quote(xpr));

            return source.Provider.CreateQuery<TEntity>(orderByCall);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void ValidatePaginationParameter(int skip, int take)
    {
        if (skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, nameof(skip));
        }

        if (take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(take));
        }
    }

    /// <summary>
    /// Parse a query parameter into components.
    /// </summary>
    /// <param name="query">The query parameters.</param>
    /// <param name="errorCode">Error code.</param>
    /// <returns>Provide a two part tuple representing the query sub-portions.</returns>
    public static (string before, string after) ParseQueryParameter(string query, ErrorCode errorCode)
    {
        // Expects "before ~ after", with spaces around the tilde. Any further segments after the
        // second are dropped.
        var query_split = query.Split(" ~ ");

        if (query_split.Length < 2)
        {
            throw new InvalidArgumentException(errorCode, "Invalid query parameters.");
        }

        return (query_split[0], query_split[1]);
    }
}
