using System.Reflection;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Controllers;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Filters;

/// <summary>
/// Filter that will log a warning for endpoints that we think are no longer used by the frontend.
/// </summary>
public class ApparentlyUnusedFilterAttribute : ActionFilterAttribute
{
    /// <inheritdoc />
    public override void OnActionExecuting(ActionExecutingContext actionContext)
    {
        // Logged at error level so that calls to endpoints thought unused show up clearly in
        // monitoring.
        var path = actionContext.HttpContext.Request.GetDisplayUrl();
        // Endpoints that are not controller actions log "?" for the controller and action names.
        var controllerName = (actionContext.ActionDescriptor as ControllerActionDescriptor)?.ControllerName ?? "?";
        var actionName = (actionContext.ActionDescriptor as ControllerActionDescriptor)?.ActionName ?? "?";

        Log.Error("Received call to api endpoint that we thought is unused {ControllerName}.{Method}, uri: {RequestUri}", controllerName, actionName, path);
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
}
