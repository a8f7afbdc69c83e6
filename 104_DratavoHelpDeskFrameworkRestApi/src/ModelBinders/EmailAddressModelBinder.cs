/*
 * Builds an EmailAddressModel for Web API action parameters from the Address and Name values of
 * the binding context's value provider. A model is set only when Address is present. Name is
 * optional and copied only when it has a value.
 */
namespace Dratavo.HelpDesk.Framework.RestApi.ModelBinders
{
    using System;
    using System.Web.Http.Controllers;
    using System.Web.Http.ModelBinding;

    using log4net;

    using HelpDesk.Framework.Core;
    using HelpDesk.Service.Contracts.Email;

    public class EmailAddressModelBinder : IModelBinder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmailAddressModelBinder));

        /// <summary>
        /// Returns true even when no Address value exists, so binding never reports failure here.
        /// In that case bindingContext.Model is left unset.
        /// </summary>
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            Log.TraceBegin();

            if (actionContext == null)
            {
                throw new ArgumentNullException("actionContext");
            }

            if (bindingContext == null)
            {
                throw new ArgumentNullException("bindingContext");
            }

            // Using this binder for any other parameter type throws InvalidCastException at
            // binding time.
            if (bindingContext.ModelType != typeof(EmailAddressModel))
            {
                throw new InvalidCastException("This Model Binder only works with EmailAddressModel");
            }

            var addressValue = bindingContext.ValueProvider.GetValue("Address");
            var nameValue = bindingContext.ValueProvider.GetValue("Name");

            if (addressValue != null)
            {
                var email = new EmailAddressModel { Address = addressValue.RawValue.ToString() };
                if (nameValue != null)
                {
                    email.Name = nameValue.RawValue.ToString();
                }
                bindingContext.Model = email;
            }
            else
            {
                Log.DebugFormat("Parameter {0} has no value to bind", bindingContext.ModelName);
            }

            Log.TraceEnd();
            return true;
        }
    }
}
