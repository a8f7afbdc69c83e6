namespace Dratavo.CloudLink.Common.Trace
{
    /// <summary>
    /// Describes a component responsible for implementing application tracing facilities.
    /// </summary>
    public interface IAppTracer
    {
        /// <summary>
        /// Logs an error-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        void Error(string message);

        /// <summary>
        /// Logs a warning-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        void Warning(string message);

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="message">A log message.</param>
        void Info(string message);

        /// <summary>
        /// Logs a verbose-level message.
        /// </summary>
        /// <param name="message">A log message.</param>
        void Verbose(string message);
    }
}
