/*
 * Web API trace writer that sends the exceptions found in trace records to the program trace under
 * the "Owin" stream.
 */
using System;
using System.Net.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Tracing;
using Dratavo.Diagnostics;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public sealed class OwinExceptionTracer : ITraceWriter
    {
        private readonly IProgramTrace _programTrace;

        public OwinExceptionTracer(IProgramTrace programTrace)
        {
            _programTrace = programTrace ?? throw new ArgumentNullException(nameof(programTrace));
        }

        public void Trace(HttpRequestMessage request, string category, System.Web.Http.Tracing.TraceLevel level, Action<TraceRecord> traceAction)
        {
            var record = new TraceRecord(request, category, level);

            // The callback fills in the record, so the exception check must come after it. Records
            // without an exception are dropped, whatever their level.
            traceAction(record);

            if (record.Exception != null)
            {
                _programTrace.WriteException(Dratavo.Diagnostics.TraceLevel.Error, OwinConstants.OwinTraceStream, record.Exception);
            }
        }
    }
}
