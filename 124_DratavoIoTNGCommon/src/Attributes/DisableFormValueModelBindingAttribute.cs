/*
 * Resource filter, usable on controllers or actions, that removes the form, form-file and
 * jQuery-form value provider factories before model binding runs, so no values are bound from the
 * form body; it does nothing after the resource executes.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;

namespace Dratavo.IoT.NGCommon.Attributes
{
    /// <summary>
    /// To disable IFormCollection bindings like ([FromForm] IFormCollection formCollection) in actions
    /// https://github.com/aspnet/AspNetCore/issues/3679
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DisableFormValueModelBindingAttribute : Attribute, IResourceFilter
    {
        public void OnResourceExecuting(ResourceExecutingContext context)
        {
            var factories = context.ValueProviderFactories;
            factories.RemoveType<FormValueProviderFactory>();
            factories.RemoveType<FormFileValueProviderFactory>();
            factories.RemoveType<JQueryFormValueProviderFactory>();
        }

        public void OnResourceExecuted(ResourceExecutedContext context)
        {
        }
    }
}
