/*
 * Turns any unhandled request exception into a JSON ErrorView response. UseConnectExceptionHandler
 * installs Handle as the exception-handling branch of the pipeline. Handle takes the error code,
 * parameter and HTTP status from a BaseException, and otherwise answers 500 with the
 * InternalServerError code. GetStatusCode holds the mapping from exception type to status.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Serilog;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;

namespace Dratavo.Connect.ManagementServer.ErrorHandling
{
    public static class ConnectExceptionHandler
    {
        private static readonly ILogger Log = new Common.Logging.LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static IApplicationBuilder UseConnectExceptionHandler(this IApplicationBuilder app)
        {
            return app.UseExceptionHandler(x => x.Run(Handle));
        }

        public static async Task Handle(HttpContext context)
        {
            // A request the client has already cancelled gets status 499 and no body, and it is
            // not logged as an error.
            if (context.RequestAborted.IsCancellationRequested)
            {
                context.Response.StatusCode = 499;
                return;
            }

            var errorView = new ErrorView { ErrorCode = ErrorCode.InternalServerError };
            var statusCode = HttpStatusCode.InternalServerError;

            var exceptionHandlerPathFeature = context.Features.Get<IExceptionHandlerFeature>();
            // Only ErrorCode and Parameter reach the client; the exception message and stack trace
            // go only to the log.
            if (exceptionHandlerPathFeature.Error != null)
            {
                var connectErrorCode = "";

                if (exceptionHandlerPathFeature.Error is BaseException connectException)
                {
                    errorView.ErrorCode = connectException.ErrorCode;
                    errorView.Parameter = connectException.Parameter;

                    statusCode = GetStatusCode(connectException);
                    // The log suffix shows the code as number and name, as in " error code
                    // <number> - <name>", followed by " param: ..." when a parameter is set. Other
                    // exception types log with an empty suffix.
                    connectErrorCode = $" error code {(int)connectException.ErrorCode} - {connectException.ErrorCode}";

                    if (!string.IsNullOrEmpty(connectException.Parameter))
                        connectErrorCode += " param: " + connectException.Parameter;
                }

                var request = context.Request.GetDisplayUrl();
                Log.Error(exceptionHandlerPathFeature.Error, "An error occured for request:'{Request}' {ConnectErrorCode}", request, connectErrorCode);
            }

            context.Response.StatusCode = (int)statusCode;
            await context.Response.WriteAsJsonAsync(errorView).ConfigureAwait(false);
        }

        private static HttpStatusCode GetStatusCode(BaseException exception)
        {
            // Type patterns also match subclasses. CacheCorrupt and FailedOperation map to 500
            // explicitly, the same as the fallback for any other BaseException.
            // UnauthorizedAccessException here is the project type brought in by the alias.
            return exception switch
            {
                EntityNotFoundException => HttpStatusCode.NotFound,
                InvalidArgumentException or FailedServiceCallException or InvalidStateException or UserAuthenticationException => HttpStatusCode.BadRequest,
                UnavailableServiceException => HttpStatusCode.ServiceUnavailable,
                UnauthorizedAccessException => HttpStatusCode.Forbidden,
                InvalidLicenseException => HttpStatusCode.PaymentRequired,
                CacheCorruptException or FailedOperationException => HttpStatusCode.InternalServerError,
                _ => HttpStatusCode.InternalServerError
            };
        }
    }
}
