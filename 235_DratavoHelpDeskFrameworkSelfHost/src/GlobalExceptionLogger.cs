namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System;
    using System.Web.Http.ExceptionHandling;
    using log4net;
    /// <summary>
    /// the global exception logger. The Webapi has a mechanism to subscribe a custom exception logger
    /// by defining a class which inherit from the <see cref="ExceptionLogger"/> class. 
    /// </summary>
    internal class GlobalExceptionLogger : ExceptionLogger
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GlobalExceptionLogger));

        #region Public Methods

        /// <summary>
        /// Logs exception caught in the Web API framework.
        /// </summary>
        /// <param name="context">the exception logger context.</param>
        public override void Log(ExceptionLoggerContext context)
        {
            // Web API passes a context, but a direct caller passing null gets an exception rather
            // than a null dereference further down.
            if(context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The request is logged as the message object, so its string form becomes the log
            // text.
            Logger.Error(context.Request, context.Exception);
        }

        #endregion
    }
}
