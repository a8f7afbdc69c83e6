/*
 * ASP.NET Core middleware that logs each request on the way in and on the way out, and can hold
 * requests back by configurable delays before passing them on. The delays are public static
 * fields, so changing them affects every request in the process. The elapsed time logged on the
 * way out includes the delays as well as the rest of the pipeline.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System.Diagnostics;

namespace Dratavo.Connect.Simulators.Mqtt
{
    public class LoggerMiddleware
    {
        private readonly RequestDelegate next;
        /// <summary>
        /// The source class is found by reflection, so log lines carry LoggerMiddleware as their
        /// source context.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        public static int API_DELAY_MS = 0;
        public static int API_SEQUENTIAL_DELAY_MS = 0;
        private static object apiSequentialApiLocker = new object();

        public LoggerMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            Stopwatch sw = new();
            sw.Start();

            string ConLog = CommonLog(context);

            Log.Debug("Inbound:  {S} Request: {GetDisplayUrl}", ConLog, context.Request.GetDisplayUrl());

            // The sequential delay sleeps while holding a shared lock, so concurrent requests pass
            // through one at a time. With 500 ms set and three requests arriving together, the
            // third waits about 1500 ms before its per-request delay starts.
            if (API_SEQUENTIAL_DELAY_MS > 0)
            {
                lock (apiSequentialApiLocker)
                {
                    Log.Debug("Sequential delay for {ApiSequentialDelayMs}ms", API_SEQUENTIAL_DELAY_MS);
                    System.Threading.Thread.Sleep(API_SEQUENTIAL_DELAY_MS);
                }
            }

            // Thread.Sleep blocks the request's thread instead of yielding it.
            if (API_DELAY_MS > 0)
            {
                Log.Debug("Delay for {ApiDelayMs}ms", API_DELAY_MS);
                System.Threading.Thread.Sleep(API_DELAY_MS);
            }

            await next(context).ConfigureAwait(false);

            long milliseconds = sw.ElapsedMilliseconds;

            Log.Debug("Outbound: {S} {QueryStringLog1} status:{ResponseStatusCode} Request Took {ElapsedTime} ms.",
                 ConLog, QueryStringLog(context), context.Response.StatusCode, milliseconds);
        }

        #region logging helper methods

        private string CommonLog(HttpContext context)
        {
            string trxnId = "";

            // The transaction id is added only when the header carries exactly one value; a
            // missing or repeated header leaves it out.
            if (context.Request.Headers.TryGetValue("transactionId", out Microsoft.Extensions.Primitives.StringValues trid) && trid.Count == 1)
            {
                trxnId = $" trid:{trid[0]} ";
            }

            return $"{context.Connection.RemoteIpAddress}:{context.Connection.RemotePort} {context.Request.Method} {context.Request.Path} QueryString size: {GetQueryStringSize(context)}{trxnId}";
        }

        private string QueryStringLog(HttpContext ctx) => $"QueryString: {ctx.Request?.QueryString.Value}";

        /// <summary>
        /// Returns 0 when the request has no query string.
        /// </summary>
        private int GetQueryStringSize(HttpContext ctx) => ctx.Request?.QueryString.Value?.Length ?? 0;

        #endregion logging helper methods
    }
}
