/*
 * Wraps each HTTP request in logging and optional added latency. It logs an inbound line, applies
 * any configured delays, passes the request to the next component, then logs an outbound line with
 * the status code and elapsed time. The two delay values are static, so they are shared by every
 * request in the process. The sequential delay is guarded by a one-slot semaphore, so requests
 * take it one at a time. The plain delay runs concurrently and is skipped for paths beginning with
 * /test/setdelay.
 */
namespace Dratavo.IoT.Simulators.GenericThermal
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Extensions;
    using Serilog;

    internal class LoggerMiddleware
    {
        static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Concurrent per-request delay in milliseconds, where 0 or less turns it off. It is public
        /// and static so it can be changed at runtime, and it is not applied to set-delay requests.
        /// </summary>
        public static int API_DELAY_MS = 0;

        /// <summary>
        /// This delay is taken while holding the semaphore. With 100 ms and five requests arriving
        /// together, the last one waits about 500 ms. It applies to every path, set-delay requests
        /// included.
        /// </summary>
        public static int API_SEQUENTIAL_DELAY_MS = 0;

        /// <summary>
        /// Has a single permit, so at most one request is inside the sequential delay at a time.
        /// </summary>
        private static readonly SemaphoreSlim _sequentialSemaphore = new SemaphoreSlim(1, 1);

        private readonly RequestDelegate next;

        public LoggerMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var watch = new System.Diagnostics.Stopwatch();
            // Started before both delays, so the logged elapsed time includes them as well as the
            // downstream work.
            watch.Start();
            var common = CommonLog(context);
            Log.Information("Inbound:  {S} Request: {GetDisplayUrl}", common, context.Request.GetDisplayUrl());

            // Lowercasing makes the prefix check case-insensitive, and a null path becomes empty
            // so StartsWith cannot throw.
            var path = context.Request.Path.Value?.ToLowerInvariant() ?? string.Empty;
            var isSetDelayRequest = path.StartsWith("/test/setdelay");

            if (API_SEQUENTIAL_DELAY_MS > 0)
            {
                await _sequentialSemaphore.WaitAsync();
                try
                {
                    Log.Debug("Sequential delay for {ApiSequentialDelayMs}ms", API_SEQUENTIAL_DELAY_MS);
                    await Task.Delay(API_SEQUENTIAL_DELAY_MS);
                }
                finally
                {
                    // Released in finally so a cancelled or failed delay cannot leave later
                    // requests blocked.
                    _sequentialSemaphore.Release();
                }
            }

            if (API_DELAY_MS > 0 && !isSetDelayRequest)
            {
                Log.Debug("Delay for {ApiDelayMs}ms", API_DELAY_MS);
                await Task.Delay(API_DELAY_MS);
            }

            // If the downstream component throws, the outbound line below is not written.
            await this.next.Invoke(context).ConfigureAwait(false);

            var elapsedMs = watch.ElapsedMilliseconds;
            Log.Information("Outbound: {S} {QueryStringLog1} status:{ResponseStatusCode} Request Took {ElapsedTime} ms.",
                common,
                QueryStringLog(context),
                context.Response.StatusCode,
                elapsedMs);
        }

        private string CommonLog(HttpContext context)
        {
            var trid = string.Empty;
            // The transaction id is added only when the header is present exactly once. A missing
            // header or repeated values leave it out.
            if (context.Request.Headers.TryGetValue("transactionId", out var requestHeaders) && requestHeaders.Count == 1)
            {
                trid = $" trid:{requestHeaders[0]} ";
            }

            return $"{context.Connection.RemoteIpAddress}:{context.Connection.RemotePort} {context.Request.Method} {context.Request.Path} QueryString size: {GetQueryStringSize(context)}{trid}";
        }

        private string QueryStringLog(HttpContext ctx) => $"QueryString: {ctx.Request?.QueryString.Value}";

        /// <summary>
        /// The length counts the leading '?', so "?a=1" gives 4. It is 0 when there is no query
        /// string.
        /// </summary>
        private int GetQueryStringSize(HttpContext ctx) => ctx.Request?.QueryString.Value?.Length ?? 0;

    }
}
