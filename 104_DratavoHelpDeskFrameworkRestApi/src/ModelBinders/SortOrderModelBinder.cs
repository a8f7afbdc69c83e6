namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;
    using Dratavo.HelpDesk.Service.Contracts.Search;

    /// <summary>
    /// Binds a sort order given as comma separated property names of <typeparamref name="T"/>, each descending when
    /// it starts with '-' (ascending without a sign or with '+'); a name that is no property is a model error.
    /// </summary>
    public class SortOrderModelBinder<T> : IModelBinder
    {
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            if (actionContext == null)
            {
                throw new ArgumentNullException("actionContext");
            }

            if (bindingContext == null)
            {
                throw new ArgumentNullException("bindingContext");
            }

            var keys = actionContext.Request.GetQueryNameValuePairs()
                .Where(pair => string.Equals(pair.Key, bindingContext.ModelName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(pair => (pair.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(key => key.Trim())
                .Where(key => key.Length > 0)
                .ToList();
            if (keys.Count == 0)
            {
                return false;
            }

            var order = new SortOrderCollection<T>();
            foreach (var key in keys)
            {
                var descending = key.StartsWith("-", StringComparison.Ordinal);
                var name = key.TrimStart('-', '+', ' ');
                var property = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    bindingContext.ModelState.AddModelError(bindingContext.ModelName, "'" + name + "' cannot be sorted on.");
                    return false;
                }

                order.Add(new SortOrder<T>(property, descending ? ListSortDirection.Descending : ListSortDirection.Ascending));
            }

            bindingContext.Model = order;
            return true;
        }
    }
}
