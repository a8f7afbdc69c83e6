namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;

    /// <summary>
    /// Binds a query string as sent: an empty or whitespace value stays a string instead of becoming null.
    /// </summary>
    public class WhitespaceStringModelBinder : IModelBinder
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

            var pair = actionContext.Request.GetQueryNameValuePairs()
                .FirstOrDefault(candidate => string.Equals(candidate.Key, bindingContext.ModelName, StringComparison.OrdinalIgnoreCase));
            if (pair.Key == null)
            {
                return false;
            }

            bindingContext.Model = pair.Value ?? string.Empty;
            return true;
        }
    }
}
