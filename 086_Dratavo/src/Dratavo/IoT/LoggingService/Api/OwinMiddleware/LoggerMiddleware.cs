using log4net;
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.IoT.LoggingService.Api.OwinMiddleware
{
    /// <summary>
    /// OWIN middleware that times each request from its arrival until the rest of the pipeline
    /// returns.
    /// </summary>
    internal class LoggerMiddleware
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="next">
        /// The next.
        /// </param>
        public LoggerMiddleware(Func<IDictionary<string, object>, Task> next)
        {
            Next = next;
        }
        #endregion

        /// <summary>
        /// Gets or sets the next.
        /// </summary>
        /// <value>
        /// The next.
        /// </value>
        public Func<IDictionary<string, object>, Task> Next
        {
            get; set;
        }

        /// <summary>
        /// This method is invoked to log all the incoming and outgoing requests.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <returns>
        /// The task item.
        /// </returns>
        public async Task Invoke(IDictionary<string, object> environment)
        {
            var sw = new Stopwatch();
            sw.Start();
            var ctx = new OwinContext(environment);

            // Built once, before the pipeline runs, so the inbound and outbound lines describe the
            // request the same way even if later middleware changes it.
            var commonLog = CommonLog(ctx);

            // Log incoming request
            Log.Debug($"Inbound:  {commonLog}");

            // Call the next OWIN middleware.
            await Next(environment);


            // Log the status code and how much time it took in response.
            var elapsedMs = sw.ElapsedMilliseconds;
            // Reached only when the pipeline completes; if Next throws, no outbound line is
            // written for that request.
            Log.Debug($"Outbound: {commonLog} status:{ctx.Response.StatusCode} Request Took {elapsedMs} ms.");
        }

        /// <summary>
        /// This method returns the IP address, request type and route.
        /// </summary>
        /// <param name="ctx">
        /// The context.
        /// </param>
        /// <returns>
        /// string.
        /// </returns>
        private string CommonLog(OwinContext ctx)
        {
            return $"{ctx.Request.RemoteIpAddress}:{ctx.Request.RemotePort} {ctx.Request.Method} {ctx.Request.Path} {ctx.Request.QueryString.Value}";
        }

        // The log variable
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}
