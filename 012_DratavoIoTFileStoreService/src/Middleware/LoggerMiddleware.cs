using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Dratavo.Iot.FileStoreService.Middleware;

/// <summary>
/// Middleware for logging each request/response with useful debugging information.
/// </summary>
public class LoggerMiddleware
{
    /// <summary>
    /// Class logger.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Request delegate.
    /// </summary>
    private readonly RequestDelegate _next;

    /// <summary>
    /// The request ID counter.
    /// </summary>
    private ulong requestCounter;

    /// <summary>
    /// Initializes a new instance of the <see cref="LoggerMiddleware"/> class.
    /// </summary>
    /// <param name="next">A function that can process an HTTP request.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public LoggerMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
    {
        _next = next;
    }

    /// <summary>
    /// Invoke the middleware implementation.
    /// </summary>
    /// <param name="context">The HTTP request/context.</param>
    /// <returns>A <see cref="Task"/> if successful, otherwise an error.</returns>
    public async Task Invoke(HttpContext context)
    {
        var sw = Stopwatch.StartNew();
        // Built before the pipeline runs, so the outgoing log shows the request as received even
        // if later middleware rewrites the path.
        var apiCallDescription = $"{context.Request?.Method} {context.Request?.Path}{context.Request?.QueryString} from {context.Connection.RemoteIpAddress}:{context.Connection.RemotePort}";
        // Middleware is a single instance shared by all requests, so the counter is incremented
        // atomically; it restarts at 1 on each process start.
        var requestId = Interlocked.Increment(ref this.requestCounter);
        try
        {
            Log.Debug("Incoming {ApiCallDescription} (rn:{RequestId})", apiCallDescription, requestId);
            await _next(context);
        }
        finally
        {
            // In finally so the outgoing line is logged even when the pipeline throws; the status
            // then may still read 200 if no handler set it.
            Log.Debug("Outgoing {ApiCallDescription} status {ResponseStatusCode} in {SwElapsedMilliseconds}ms (rn:{RequestId})", apiCallDescription, context.Response.StatusCode, sw.ElapsedMilliseconds, requestId);
        }
    }
}
