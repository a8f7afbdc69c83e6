/*
 * MVC exception filter that turns exceptions into SCIM error JSON. It starts from 500 with the
 * exception message as the detail. It then adjusts the status for ScimException and three project
 * exception types and sets the result directly.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ScimJson;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Scim.Models;
using Dratavo.Scim.Models.Schema.Error;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.ErrorHandling
{
    public class ScimExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            var error = new ScimError
            {
                Status = ((int)HttpStatusCode.InternalServerError).ToString(),
                Detail = context.Exception.Message
            };
            switch (context.Exception)
            {
                // A ScimException supplies both its own status and its ErrorMsg as the detail. The
                // other cases keep the exception's Message.
                case ScimException scimException:
                    error.Status = ((int)scimException.StatusCode).ToString();
                    error.Detail = scimException.ErrorMsg;
                    break;
                case InvalidArgumentException:
                    error.Status = ((int)HttpStatusCode.BadRequest).ToString();
                    break;
                case EntityNotFoundException:
                    error.Status = ((int)HttpStatusCode.NotFound).ToString();
                    break;
                case UnauthorizedAccessException:
                    error.Status = ((int)HttpStatusCode.Forbidden).ToString();
                    break;
            }

            // The status is stored as text in the SCIM body, so it is parsed back into an int for
            // the HTTP status, with 500 if parsing fails.
            if (!int.TryParse(error.Status, out var statusCode))
                statusCode = (int)HttpStatusCode.InternalServerError;

            // Assigning Result marks the exception as handled, so it does not go on to
            // ConnectExceptionHandler.
            context.Result = new ContentResult
            {
                Content = NewtonsoftScimWrapper.Serialize(error),
                ContentType = "application/json",
                StatusCode = statusCode
            };
        }
    }
}
