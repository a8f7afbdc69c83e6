using log4net;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class LogExtensions
    {
        /// <summary>
        /// Logs the string meant for non-debug mode to the desired logger's debug level, if one is given
        /// </summary>
        /// <param name="logger">The desired ILogger to log with</param>
        /// <param name="toLogIfDebug">The string to log if the server is in debug mode</param>
        /// <param name="toLogIfNotDebug">The string to log if the server is not in debug mode</param>
        public static void IfDebug(this ILog logger, string toLogIfDebug, string? toLogIfNotDebug = null)
        {
            if (toLogIfNotDebug != null)
            {
                logger.Debug(toLogIfNotDebug);
            }
        }
    }
}
