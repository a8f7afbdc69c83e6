/*
 * Middleware that logs each request at debug level when it comes in and again when it goes out.
 * The lines hold the method, path, query, client address and port, the response status and the
 * elapsed milliseconds.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Serilog;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.LoggingService.Api.Middleware
{
    public class LoggerMiddleware
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RequestDelegate _next;

        public LoggerMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var sw = Stopwatch.StartNew();
            // The description is built once before the rest of the pipeline runs, so the outgoing
            // line repeats the same request text even if later components change the path.
            var apiCallDescription = $"{context.Request?.Method} {context.Request?.Path}{context.Request?.QueryString} from {context.Connection.RemoteIpAddress}:{context.Connection.RemotePort}";
            try
            {
                Log.Debug("Incoming " + apiCallDescription);
                await _next.Invoke(context);
            }
            finally
            {
                // Because this is in finally, it is written even when a later component throws,
                // and it shows whatever status was set at that point.
                Log.Debug($"Outgoing {apiCallDescription} status {context.Response.StatusCode} in {sw.ElapsedMilliseconds}ms");
            }
        }
    }
}
