namespace Dratavo.HelpDesk.Framework.SelfHost.Logging
{
    using System;
    using System.Diagnostics;

    using log4net;
    using log4net.Core;
    using Microsoft.Owin.Logging;
    using ILogger = Microsoft.Owin.Logging.ILogger;

    /// <summary>
    /// the Owin logger.  The Owin component has a logging mechansim implemented which will
    /// log the traces of the Owin components. This is the custom Logger which is subscribed with the Owin.
    /// This logger implements the <see cref="ILogger"/> interface.  WriteCore functions is called by the Owin component.
    /// </summary>
    public class OwinLogger : ILogger
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OwinLogger"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        public OwinLogger(string name)
        {
            // The prefix groups every OWIN trace under one logger hierarchy, so log4net
            // configuration can target "OwinLogger" as a whole.
            Name = "OwinLogger." + name;
            Log = LogManager.GetLogger(Name);
            Log.Debug("Created Logger: " + Log.Logger.Name);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        private string Name { get; set; }

        /// <summary>
        /// Gets or sets the log4net Logger.
        /// </summary>
        private ILog Log { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// This function is called by the Owin component.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="eventId">The event id.</param>
        /// <param name="state">The state.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="formatter">The formatter.</param>
        /// <returns>a boolean value true when the logging is enabled</returns>
        public bool WriteCore(TraceEventType eventType, int eventId, object state, Exception exception, Func<object, Exception, string> formatter)
        {
            // Critical and Error map to Error, and Warning maps to Warn, so OWIN failures appear
            // at the usual thresholds for this logger.
            Level level;
            switch (eventType)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    level = Level.Error;
                    break;
                case TraceEventType.Warning:
                    level = Level.Warn;
                    break;
                case TraceEventType.Information:
                    level = Level.Info;
                    break;
                case TraceEventType.Verbose:
                    level = Level.Verbose;
                    break;
                default:
                    level = Level.Debug;
                    break;
            }

            // A null state is the way OWIN asks whether a level is enabled; nothing is written
            // then, only the check below is answered.
            if (state != null)
            {
                // The state object becomes the message as it stands; the formatter is never
                // called.
                var loggingEvent = new LoggingEvent(typeof(OwinLogger), Log.Logger.Repository, Log.Logger.Name, level, state, exception);
                Log.Logger.Log(loggingEvent);
            }

            // This reports whether the level is enabled, not whether an event was written.
            return Log.Logger.IsEnabledFor(level);
        }
        #endregion
    }
}
