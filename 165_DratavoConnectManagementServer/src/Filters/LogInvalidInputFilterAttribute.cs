/*
 * Stops actions whose model binding failed. Every error carrying an exception or message is logged
 * with its model state key and the request URL. The action is then replaced by a 400 response
 * listing the keys that have errors. Actions with valid model state run unchanged.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Filters;

/// <summary>
/// Filter to log errors when invalid requests are sent.
/// </summary>
public sealed class LogInvalidInputFilterAttribute : ActionFilterAttribute
{
    /// <inheritdoc />
    public override void OnActionExecuting(ActionExecutingContext actionContext)
    {
        if (actionContext.ModelState.IsValid)
        {
            base.OnActionExecuting(actionContext);
            return;
        }

        foreach (var keyValuePair in actionContext.ModelState)
        {
            var errors = keyValuePair.Value.Errors;
            if (errors.Count == 0) continue;
            foreach (var err in errors)
            {
                //If ErrorMessage is not empty, then we want append the message from any exception.
                if (err.Exception != null || !string.IsNullOrEmpty(err.ErrorMessage))
                {
                    var errMessage = ExtractErrorMessage(err);
                    Log.Error(err.Exception, "Error occurred while deserializing {StateKey} for {GetDisplayUrl}: {ErrorMessage}", keyValuePair.Key, actionContext.HttpContext.Request.GetDisplayUrl(), errMessage);
                }
            }
        }

        // Setting Result short-circuits the action, so it never runs with the invalid input.
        actionContext.Result = new BadRequestObjectResult(new { Message = "Invalid request format", InvalidFields = actionContext.ModelState.Where(kv => kv.Value.Errors.Count > 0).Select(kv => kv.Key) });
    }

    /// <summary>
    /// Joins the error message and the exception message with one space, so "Bad value" plus an
    /// exception gives "Bad value " followed by the exception text; an empty message yields only
    /// the exception text.
    /// </summary>
    private static string ExtractErrorMessage(ModelError error)
    {
        var errorMessage = error.ErrorMessage;

        if (!string.IsNullOrEmpty(errorMessage) && error.Exception != null)
        {
            errorMessage += " ";
        }

        errorMessage += error.Exception?.Message;
        return errorMessage;
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);
}
