using log4net;
using Microsoft.Owin;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.Hue.OwinMiddleware
{
    /// <summary>
    /// OWIN middleware that logs each request and its response with their bodies (BodyLogger) and
    /// the time the rest of the pipeline took.
    /// </summary>
    internal class LoggerMiddleware : Microsoft.Owin.OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LoggerMiddleware(Microsoft.Owin.OwinMiddleware next)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var sw = Stopwatch.StartNew();
            var ctx = new OwinContext(context.Environment);
            // Made before the pipeline runs, so it buffers the response Web API writes.
            var bodyLogger = new BodyLogger(ctx);
            string commonLog = $"{ctx.Request.Method} {ctx.Request.Path} {ctx.Request.QueryString}";

            Log.Debug($"Inbound:  {commonLog} {bodyLogger.GetRequestBody()}");

            await Next.Invoke(context);

            // GetResponseBody also copies the buffered response out to the client, so it runs
            // whether or not debug logging is on.
            string responseBody = bodyLogger.GetResponseBody();
            Log.Debug($"Outbound: {commonLog} status:{ctx.Response.StatusCode} {responseBody} Request Took {sw.ElapsedMilliseconds} ms.");
        }
    }
}
