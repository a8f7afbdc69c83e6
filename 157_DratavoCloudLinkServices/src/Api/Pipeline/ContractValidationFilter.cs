/*
 * Web API action filter that throws ContractValidationException when a non-GET action's model
 * binding or validation has failed. GlobalExceptionHandler turns that exception into a 400
 * response listing the errors.
 */
using Dratavo.CloudLink.Services.Api.Exceptions;
using System;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public sealed class ContractValidationFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (actionContext == null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            // GET requests skip the model state check even when the state is invalid.
            if (actionContext.Request.Method == HttpMethod.Get)
            {
                return;
            }

            if (!actionContext.ModelState.IsValid)
            {
                throw new ContractValidationException(actionContext.ModelState);
            }
        }
    }
}
