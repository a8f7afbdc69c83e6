/*
 * Binds a Web API parameter of type EmailAddressModel from the request's value provider, using the
 * "Address" and "Name" keys. It checks its arguments and the target type first, and throws on
 * either. It builds a model only when an address value exists, adding the name if one is present.
 * Any call that does not throw reports success, even when nothing was bound and Model stays unset.
 */
using System;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Contracts.Email
{
    public class EmailAddressModelBinder : IModelBinder
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(EmailAddressModelBinder));

        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            Log.TraceBegin();

            if (actionContext == null)
            {
                throw new ArgumentNullException("actionContext");
            }
            else if (bindingContext == null)
            {
                throw new ArgumentNullException("bindingContext");
            }
            else if (bindingContext.ModelType != typeof(EmailAddressModel))
            {
                // A mismatched model type throws instead of returning false, so registering this
                // binder for another type fails loudly at bind time.
                throw new InvalidCastException("This Model Binder only works with EmailAddressModel");
            }

            var addressResult = bindingContext.ValueProvider.GetValue("Address");
            var nameResult = bindingContext.ValueProvider.GetValue("Name");

            if (addressResult != null)
            {
                var email = new EmailAddressModel
                {
                    Address = addressResult.RawValue.ToString()
                };

                if (nameResult != null)
                {
                    // RawValue is turned into text with ToString, so a non-string raw value binds
                    // as its string form.
                    email.Name = nameResult.RawValue.ToString();
                }

                bindingContext.Model = email;
            }
            else
            {
                Log.DebugFormat("Parameter {0} has no value to bind", bindingContext.ModelName);
            }

            Log.TraceEnd();
            // Returning true with no address leaves the model null rather than failing binding, so
            // callers must handle a null EmailAddressModel.
            return true;
        }
    }
}
