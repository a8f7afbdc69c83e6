/*
 * Web API exception logger that writes each logged exception at Error level to the program trace
 * under the category "General".
 */
using Dratavo.Diagnostics;
using System;
using System.Web.Http.ExceptionHandling;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public class GlobalExceptionLogger : ExceptionLogger
    {
        private const string ContextKey = "Context";
        private const string CorrelationIdKey = "CorrelationId";
        private readonly IProgramTrace _trace;

        public GlobalExceptionLogger(IProgramTrace trace)
        {
            _trace = trace ?? throw new ArgumentNullException(nameof(trace));
        }

        public override void Log(ExceptionLoggerContext context)
        {
            // A null context is ignored rather than treated as an error.
            if (context == null)
            {
                return;
            }

            _trace.WriteException(TraceLevel.Error, "General", context.Exception);
        }
    }
}
