/*
 * Logs each HTTP request twice at Debug level: once on entry, and once on exit with the status
 * code and elapsed milliseconds. It wraps the rest of the pipeline in a try/finally, so the exit
 * line is written even when a later component throws.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Dratavo.IoT.LoggingService.Api.Middleware;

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
        // Built once before the call, so the exit line repeats the method, path, query and client
        // endpoint as they were on entry.
        var apiCallDescription = $"{context.Request?.Method} {context.Request?.Path}{context.Request?.QueryString} from {context.Connection.RemoteIpAddress}:{context.Connection.RemotePort}";
            
        try
        {
            Log.Debug("Incoming " + apiCallDescription);
            await _next.Invoke(context);
        }
        finally
        {
            Log.Debug($"Outgoing {apiCallDescription} status {context.Response.StatusCode} in {sw.ElapsedMilliseconds}ms");
        }
    }
}
