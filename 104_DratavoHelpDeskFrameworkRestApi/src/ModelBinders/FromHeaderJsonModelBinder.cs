namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;
    using Newtonsoft.Json;

    /// <summary>
    /// Binds the JSON of the request header named by the parameter's binder name; an absent header leaves the default,
    /// malformed JSON is a model error.
    /// </summary>
    public class FromHeaderJsonModelBinder : IModelBinder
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

            IEnumerable<string> values;
            if (!actionContext.Request.Headers.TryGetValues(bindingContext.ModelName, out values))
            {
                return false;
            }

            try
            {
                bindingContext.Model = JsonConvert.DeserializeObject(values.First(), bindingContext.ModelType);
                return true;
            }
            catch (JsonException exception)
            {
                bindingContext.ModelState.AddModelError(bindingContext.ModelName, exception.Message);
                return false;
            }
        }
    }
}
