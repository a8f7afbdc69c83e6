/*
 * Turns the raw filter models that a subclass supplies into PagePropertyFilter objects by
 * splitting each path on dots and passing the split path and raw string to
 * PagePropertyFilterHelper<T> for a typed value.
 */
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.WebEntities.Pagination
{
    using System.Collections.Generic;

    public abstract class PageFiltersCollection<T> : IPageFiltersCollection
    {
        protected abstract IEnumerable<IPagePropertyFilterModel> GetPropertyFiltersModels();

        public IEnumerable<PagePropertyFilter> GetFilters()
        {
            var result = new List<PagePropertyFilter>();

            var propertyFilersModels = GetPropertyFiltersModels();
            // A null sequence from the subclass yields an empty list rather than an error.
            if (propertyFilersModels != null)
            {
                foreach (var model in propertyFilersModels)
                {
                    // Empty segments are dropped, so "Device..Name" and "Device.Name" both give
                    // ["Device", "Name"].
                    var propertyPath = model.Path.Split(".", System.StringSplitOptions.RemoveEmptyEntries);
                    var value = PagePropertyFilterHelper<T>.GetValueFromString(propertyPath, model.Value);

                    result.Add(new PagePropertyFilter(propertyPath, value, model.Operation));
                }
            }

            return result;
        }
    }
}
