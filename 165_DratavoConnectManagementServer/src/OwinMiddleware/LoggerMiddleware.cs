/*
 * Logs each request twice at debug level. The first entry is written on arrival, with the remote
 * endpoint, method, path and query length. The second is written after the rest of the pipeline
 * finishes, with the query text, status code and elapsed milliseconds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Serilog;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware
{
    /// <summary>
    /// Log incoming and outgoing calls to MC
    /// </summary>
    internal class LoggerMiddleware
    {
        #region Fields
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RequestDelegate next;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="next">Next step in middleware chain</param>
        public LoggerMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        #region Public methods
        /// <summary>
        /// Main logger, dealing with incoming and outgoing log
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Invoke(HttpContext context)
        {
            var sw = new Stopwatch();
            sw.Start();

            // Captured before the next step runs and reused as the start of the outbound line.
            var commonLog = CommonLog(context);

            Log.Debug("Inbound:  {S}", commonLog);
            await next(context).ConfigureAwait(false);
            // Elapsed time covers the downstream pipeline; if next throws, the exception escapes
            // and no outbound line is written.
            var duration = sw.ElapsedMilliseconds;

            var verb = "Took";
            if (context.RequestAborted.IsCancellationRequested)
            {
                verb = "Cancelled after";
                // A cancelled request with no handled exception recorded is logged as an endpoint
                // that could observe the cancellation token.
                if (context.Features.Get<IExceptionHandlerFeature>() == null)
                {
                    Log.Debug("Candidate api to support cancellation token: {RequestMethod} {RequestPath} {S}", context.Request.Method,
                        context.Request.Path, QueryStringLog(context));
                }
            }

            Log.Debug("Outbound: {S} {QueryStringLog1} status:{ResponseStatusCode} Request {Verb} {ElapsedTime} ms.",
                commonLog, QueryStringLog(context), context.Response.StatusCode, verb, duration);
        }
        #endregion

        #region Internal methods
        private string CommonLog(HttpContext context)
        {
            var queryStringSize = GetQueryStringSize(context);
            return $"{context.Connection.RemoteIpAddress}:{context.Connection.RemotePort} {context.Request.Method} " +
                   $"{context.Request.Path} QueryString size: {queryStringSize}";
        }

        private string QueryStringLog(HttpContext ctx)
        {
            // Returns empty when a step set the "OmitQueryLog" item to true, or when the query
            // string is empty; that item must hold a bool or the cast throws.
            if ((ctx.Items.TryGetValue("OmitQueryLog", out var value) && (bool)value) || ctx.Request?.QueryString.Value?.Length == 0)
            {
                return string.Empty;
            }

            return $"QueryString: {ctx.Request?.QueryString.Value}";
        }

        /// <summary>
        /// Length of the raw query string including its leading "?", or 0 when there is none.
        /// </summary>
        private int GetQueryStringSize(HttpContext ctx) => ctx.Request?.QueryString.Value?.Length ?? 0;
        #endregion
    }
}
