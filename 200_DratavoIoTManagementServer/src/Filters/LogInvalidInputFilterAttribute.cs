/*
 * Runs before each action it decorates and checks whether model binding or validation left errors
 * in ModelState. When there are errors, it logs each one with its ModelState key and the request
 * URL, then sets a 400 result that lists the keys with errors, and setting that result stops the
 * action from running. When ModelState is valid, the request continues unchanged.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Serilog;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Filters
{
    /// <summary>
    /// An action filter that logs any validation issues that occur when deserializing API requests.
    /// </summary>
    public sealed class LogInvalidInputFilterAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The logger is tagged with this attribute's type as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <inheritdoc />
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            if (actionContext.ModelState.IsValid == false)
            {
                foreach (var keyValuePair in actionContext.ModelState)
                {
                    var errors = keyValuePair.Value.Errors;
                    if (errors.Count > 0)
                    {
                        foreach (var error in errors)
                        {
                            // An error with neither an exception nor a message is not logged, but
                            // its key still appears in the response.
                            if (error.Exception is not null || !string.IsNullOrEmpty(error.ErrorMessage))
                            {
                                var errorMessage = ExtractErrorMessage(error);

                                // Passing the exception lets the logger record its full details
                                // and stack trace, not only its message.
                                Log.Error(error.Exception, "Error occurred while deserializing {StateKey} for {GetDisplayUrl}: {ErrorMessage}", keyValuePair.Key, actionContext.HttpContext.Request.GetDisplayUrl(), errorMessage);
                            }
                        }
                    }
                }

                // Only keys with at least one error are listed, so a body with a bad "Name" field
                // yields InvalidProperties ["Name"].
                actionContext.Result = new BadRequestObjectResult(new
                {
                    Title = "Invalid request format",
                    InvalidProperties = actionContext.ModelState.Where(kv => kv.Value.Errors.Count > 0).Select(kv => kv.Key)
                });
            }
            else
            {
                base.OnActionExecuting(actionContext);
            }
        }

        /// <summary>
        /// If both the message and the exception are present, they are joined by a space, so
        /// "Required" and "Bad" become "Required Bad"; if only one is present, it is used alone.
        /// </summary>
        private static string ExtractErrorMessage(ModelError error)
        {
            var errorMessage = error.ErrorMessage;
            if (!string.IsNullOrEmpty(errorMessage) && error.Exception is not null)
            {
                errorMessage += " ";
            }

            errorMessage += error.Exception?.Message;
            return errorMessage;
        }
    }
}
