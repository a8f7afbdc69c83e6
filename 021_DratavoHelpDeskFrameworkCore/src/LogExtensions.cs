namespace Dratavo.HelpDesk.Framework.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using log4net.Core;

    /// <summary>
    /// Trace and verbose logging on top of log4net's levels.
    /// </summary>
    public static class LogExtensions
    {
        public static void TraceBegin(this ILoggerWrapper log, [CallerMemberName] string memberName = "")
        {
            // The member name comes from the caller through CallerMemberName; only pass it
            // explicitly to override it.
            Write(log, Level.Trace, "Begin " + memberName, null);
        }

        public static void TraceEnd(this ILoggerWrapper log, [CallerMemberName] string memberName = "")
        {
            Write(log, Level.Trace, "End " + memberName, null);
        }

        public static void Verbose(this ILoggerWrapper log, string message, Exception exception)
        {
            Write(log, Level.Verbose, message, exception);
        }

        public static void Verbose(this ILoggerWrapper log, string message)
        {
            Write(log, Level.Verbose, message, null);
        }

        public static bool IsVerboseEnabled(this ILoggerWrapper log)
        {
            // A null log reports verbose logging as disabled.
            return log != null && log.Logger.IsEnabledFor(Level.Verbose);
        }

        private static void Write(ILoggerWrapper log, Level level, string message, Exception exception)
        {
            // The declaring type lets log4net report the caller, not this class, as the location.
            if (log != null && log.Logger.IsEnabledFor(level))
            {
                log.Logger.Log(typeof(LogExtensions), level, message, exception);
            }
        }
    }
}
