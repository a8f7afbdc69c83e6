// Stand-in for Dratavo.XSight.Framework.Core (feature toggles, log helpers), not in this tree.
using System;
using System.Configuration;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;

namespace Dratavo.XSight.Framework.Core
{
    /// <summary>
    /// A toggle is on when appSettings holds "true" under its id.
    /// </summary>
    public static class FeatureToggles
    {
        public static bool IsEnabled(string id)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[id], out var enabled) && enabled;
        }
    }

    public static class LogExtensions
    {
        public static void TraceBegin(this ILog log, [CallerMemberName] string memberName = "")
        {
            if (log.IsTraceEnabled())
            {
                log.Logger.Log(typeof(LogExtensions), Level.Trace, memberName + ": begin", null);
            }
        }

        public static void TraceEnd(this ILog log, [CallerMemberName] string memberName = "")
        {
            if (log.IsTraceEnabled())
            {
                log.Logger.Log(typeof(LogExtensions), Level.Trace, memberName + ": end", null);
            }
        }

        public static bool IsTraceEnabled(this ILog log) => log.Logger.IsEnabledFor(Level.Trace);

        public static bool IsVerboseEnabled(this ILog log) => log.Logger.IsEnabledFor(Level.Verbose);
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
