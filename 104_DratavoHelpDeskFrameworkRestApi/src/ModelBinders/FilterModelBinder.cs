namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// Binds the query parameters named after properties of <typeparamref name="T"/> (repeated, or comma separated) into a filter.
    /// </summary>
    public class FilterModelBinder<T> : IModelBinder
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

            var filter = new FilterCollection<T>();
            foreach (var parameter in actionContext.Request.GetQueryNameValuePairs()
                .Where(pair => typeof(T).GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null)
                .GroupBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase))
            {
                filter[parameter.Key] = parameter.SelectMany(pair => (pair.Value ?? string.Empty).Split(',')).ToList();
            }
            bindingContext.Model = filter;
            return true;
        }
    }
}
