using log4net;
using log4net.Core;

namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Represents an application tracing utility based on the log4net library.
    /// The tracing information is routed in assoc. with a corresponding log stream,
    /// and is ultimately redirected into a configured log appender.
    /// </summary>
    internal sealed class Log4NetAppTracer : IAppTracer
    {
        /// <summary>
        /// The key under which the stream name is stored in the logical thread context, so layouts
        /// and filters can route by stream; it also serves as the parameter name reported by the
        /// constructor's validation.
        /// </summary>
        private const string StreamPropertyName = "stream";
        private readonly ILog _log;
        private readonly string _stream;

        /// <summary>
        /// Instantiates a new application tracer.
        /// </summary>
        /// <param name="stream">A stream name.</param>
        /// <param name="log">A log4net agent.</param>
        public Log4NetAppTracer(string stream, ILog log)
        {
            _stream = Validate.NotNullOrWhiteSpace(stream, StreamPropertyName);
            _log = Validate.NotNull(log, nameof(log));
        }

        /// <summary>
        /// Logs an error-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        public void Error(string message)
        {
            // The property is shared by every tracer on the same logical call context, so it must
            // be set before each call; otherwise the entry would carry whichever stream logged
            // last.
            LogicalThreadContext.Properties[StreamPropertyName] = _stream;
            _log.Error(message);
        }

        /// <summary>
        /// Logs a warning-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        public void Warning(string message)
        {
            LogicalThreadContext.Properties[StreamPropertyName] = _stream;
            _log.Warn(message);
        }

        /// <summary>
        /// Logs an information-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        public void Info(string message)
        {
            LogicalThreadContext.Properties[StreamPropertyName] = _stream;
            _log.Info(message);
        }

        /// <summary>
        /// Logs a verbose-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        public void Verbose(string message)
        {
            LogicalThreadContext.Properties[StreamPropertyName] = _stream;
            // ILog has no verbose method, so the call goes through the underlying logger; passing
            // LogImpl as the boundary type keeps caller location information pointing at user
            // code.
            _log.Logger.Log(typeof(LogImpl), Level.Verbose, message, null);
        }
    }
}
