using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.Owin;

namespace Dratavo.IoT.Simulators.HomeComfort.OwinMiddleware
{
    /// <summary>
    /// Logs each request as it comes in, and its status and time once the rest of the pipeline
    /// returns.
    /// </summary>
    public class LoggerMiddleware : Microsoft.Owin.OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LoggerMiddleware(Microsoft.Owin.OwinMiddleware next)
            : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            var sw = Stopwatch.StartNew();
            var commonLog = $"{context.Request.Method} {context.Request.Path} {context.Request.QueryString}";

            Log.Debug($"Inbound:  {commonLog}");
            await Next.Invoke(context);
            Log.Debug($"Outbound: {commonLog} status:{context.Response.StatusCode} Request Took {sw.ElapsedMilliseconds} ms.");
        }
    }
}
