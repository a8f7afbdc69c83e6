/*
 * Lets callers choose a log4net Level at runtime instead of calling Debug, Info and so on.
 */
using log4net;
using log4net.Core;
using System;

namespace Dratavo.IoT.Common
{
    public static class LogExtensions
    {
        public static void LogWithLevel(this ILog logger, Level logLevel, string message)
        {
            logger.LogWithLevel(logLevel, message, null);
        }

        public static void LogWithLevel(this ILog logger, Level logLevel, string message, Exception ex)
        {
            // logger.GetType() is the stack boundary type log4net uses to find the caller
            // location; a null ex logs no exception.
            logger.Logger.Log(logger.GetType(), logLevel, message, ex);
        }
    }
}
