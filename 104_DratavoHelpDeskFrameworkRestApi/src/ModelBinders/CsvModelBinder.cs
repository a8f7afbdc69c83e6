namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;

    /// <summary>
    /// Binds a query parameter given as comma separated values (or repeated) into an enumerable of its element type;
    /// an absent parameter leaves the default, a value that does not convert is a model error.
    /// </summary>
    public class CsvModelBinder : IModelBinder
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

            var texts = actionContext.Request.GetQueryNameValuePairs()
                .Where(pair => string.Equals(pair.Key, bindingContext.ModelName, StringComparison.OrdinalIgnoreCase))
                .SelectMany(pair => (pair.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(text => text.Trim())
                .ToList();
            if (texts.Count == 0)
            {
                return false;
            }

            var elementType = bindingContext.ModelType.IsArray
                ? bindingContext.ModelType.GetElementType()
                : bindingContext.ModelType.GetGenericArguments().FirstOrDefault() ?? typeof(string);
            var converter = TypeDescriptor.GetConverter(elementType);
            var values = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var text in texts)
            {
                try
                {
                    values.Add(converter.ConvertFromInvariantString(text));
                }
                catch (Exception exception) when (exception is FormatException || exception is NotSupportedException || exception.InnerException is FormatException)
                {
                    bindingContext.ModelState.AddModelError(bindingContext.ModelName, "'" + text + "' is not a valid " + elementType.Name + ".");
                    return false;
                }
            }

            var array = Array.CreateInstance(elementType, values.Count);
            values.CopyTo(array, 0);
            bindingContext.Model = array;
            return true;
        }
    }
}
