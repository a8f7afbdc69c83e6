/*
 * Adds a final exception-handling branch to the ASP.NET Core pipeline. When a later component
 * throws, Handle logs the caught exception with the request path and sets status 500.
 */
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.LoggingService.Api;

public static class ExceptionLogger
{
    private static readonly ILogger Logger = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static IApplicationBuilder UseConnectExceptionHandler(this IApplicationBuilder app)
    {
        return app.UseExceptionHandler(x => x.Run(Handle));
    }

    public static async Task Handle(HttpContext context)
    {
        var handler = context.Features.Get<IExceptionHandlerFeature>();

        if (handler.Error != null)
        {
            Logger.Error(handler.Error, "An error occured for request:{RequestPath}'", context.Request?.Path);
        }

        // Set after logging, so every handled error ends as status 500.
        context.Response.StatusCode = 500;
    }
}
