/*
 * Installs the ASP.NET Core exception handler so that an unhandled exception is logged with its
 * request path and the response gets status 500. UseConnectExceptionHandler wires Handle into that
 * handler pipeline, and Handle reads the exception from the IExceptionHandlerFeature set by the
 * handler middleware.
 */
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.LoggingService.Api
{
    public static class ExceptionLogger
    {
        private static readonly Serilog.ILogger Logger = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IApplicationBuilder UseConnectExceptionHandler(this IApplicationBuilder app)
        {
            return app.UseExceptionHandler(x => x.Run(Handle));
        }

        public static async Task Handle(HttpContext context)
        {
            var exceptionHandlerFeature = context.Features.Get<IExceptionHandlerFeature>();
            if (exceptionHandlerFeature.Error != null)
            {
                Logger.Error(exceptionHandlerFeature.Error, "An error occured for request:{RequestPath}'", context.Request?.Path);
            }

            // The status is set to 500 whether or not an error was logged, and no body is written.
            context.Response.StatusCode = 500;
        }
    }
}
