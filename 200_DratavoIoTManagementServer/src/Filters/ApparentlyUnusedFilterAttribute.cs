using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Filters
{
    /// <summary>
    /// Reports an error if called. This filter attribute is only ever used when we believe
    /// that the API endpoint not being used but where we aren't 100% sure.
    /// </summary>
    public class ApparentlyUnusedFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The logger is tagged with this filter's type, so these entries can be filtered by source
        /// context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <inheritdoc />
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            string requestUri = actionContext.HttpContext.Request.GetDisplayUrl();
            // Non-controller actions give null here, and the names fall back to "?".
            ControllerActionDescriptor? controllerActionDescriptor = actionContext.ActionDescriptor as ControllerActionDescriptor;
            string? controllerName = controllerActionDescriptor?.ControllerName ?? "?";
            string? actionName = controllerActionDescriptor?.ActionName ?? "?";
            // Logged at error level so any call stands out; the request is not blocked and the
            // action still runs.
            Log.Error("Received call to api endpoint that we thought is unused {ControllerName}.{Method}, uri: {RequestUri}", controllerName, actionName, requestUri);
        }
    }
}
