/*
 * Times each HTTP request through the rest of the pipeline and logs an inbound and an outbound
 * line for it, optionally holding the request back first. Invoke builds a shared prefix with
 * CommonLog, logs it, applies the configured delays, awaits the next middleware, then logs the
 * response status and the elapsed time. The two public static delay fields are shared by every
 * request and every instance, so changing them at runtime affects all requests that arrive
 * afterwards.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Extensions;
using ILogger = Serilog.ILogger;
using Serilog;

namespace Dratavo.Connect.Simulators.GenericThermal
{
    /// <summary>
    /// Represents the logic for requests and responses to be logged within a middleware for the simulator.
    /// </summary>
    internal class LoggerMiddleware
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.
             ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// The next.
        /// </summary>
        private readonly RequestDelegate next;

        /// <summary>
        /// Time to delay in milliseconds.
        /// </summary>
        public static int API_DELAY_MS = 0;
        public static int API_SEQUENTIAL_DELAY_MS = 0;
        /// <summary>
        /// One slot means only one request at a time sleeps through the sequential delay; with 3
        /// requests arriving together and 100 ms, the last one leaves the wait after about 300 ms.
        /// </summary>
        private static readonly SemaphoreSlim _sequentialSemaphore = new(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerMiddleware"/> class.
        /// </summary>
        /// <param name="next">The next.</param>
        public LoggerMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        /// <summary>
        /// Invokes a function within the middleware bypass.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>Returns a function delegate.</returns>
        public async Task Invoke(HttpContext context)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            var commonLog = CommonLog(context);
            Log.Information("Inbound:  {S} Request: {GetDisplayUrl}", commonLog, context.Request.GetDisplayUrl());
            // The path is lower-cased so the set-delay prefix check below matches regardless of
            // case; a null path becomes empty and matches nothing.
            var path = context.Request.Path.Value?.ToLowerInvariant() ?? string.Empty;
            // Set-delay requests skip the per-request delay so a delay can always be changed
            // quickly, but they still queue through the sequential delay.
            bool isSetDelayRequest = path.StartsWith("/test/setdelay");
            if (API_SEQUENTIAL_DELAY_MS > 0)
            {
                // Requests queue here one by one, so the sequential delay adds up across
                // concurrent requests rather than overlapping.
                await _sequentialSemaphore.WaitAsync();
                try
                {
                    Log.Debug("Sequential delay for {ApiSequentialDelayMs}ms", API_SEQUENTIAL_DELAY_MS);
                    await Task.Delay(API_SEQUENTIAL_DELAY_MS);
                }
                finally
                {
                    // Releasing in finally keeps the single slot from staying taken if the delay
                    // throws, which would block every later request.
                    _sequentialSemaphore.Release();
                }
            }
            // Unlike the sequential delay, this one runs concurrently, so parallel requests each
            // wait about API_DELAY_MS at the same time.
            if (API_DELAY_MS > 0 && !isSetDelayRequest)
            {
                Log.Debug("Delay for {ApiDelayMs}ms", API_DELAY_MS);
                await Task.Delay(API_DELAY_MS);
            }
            await next.Invoke(context).ConfigureAwait(false);
            // The stopwatch started before both delays, so the logged time includes them as well
            // as the downstream processing.
            var millis = stopWatch.ElapsedMilliseconds;
            Log.Information("Outbound: {S} {QueryStringLog1} status:{ResponseStatusCode} Request Took {ElapsedTime} ms.", commonLog, QueryStringLog(context), context.Response.StatusCode, millis);
        }

        private string CommonLog(HttpContext context)
        {
            string trid = "";
                
            // The transaction id is added only when the header carries exactly one value; a
            // missing or repeated header leaves trid empty.
            if(context.Request.Headers.TryGetValue("transactionId", out StringValues trids ) && trids.Count==1)
            {
                trid = " trid:" + trids[0] + " ";
            }

            return $"{context.Connection.RemoteIpAddress}:{context.Connection.RemotePort} {context.Request.Method} {context.Request.Path} QueryString size: {GetQueryStringSize(context)}{trid}";
        }

        private string QueryStringLog(HttpContext ctx) => "QueryString: " + ctx.Request?.QueryString.Value;

        /// <summary>
        /// Counts the raw query string including its leading '?', and gives 0 when there is none.
        /// </summary>
        private int GetQueryStringSize(HttpContext ctx) => ctx.Request?.QueryString.Value?.Length ?? 0;
    }
}
