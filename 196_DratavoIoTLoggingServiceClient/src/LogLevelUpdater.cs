/*
 * Keeps log4net's root logger level in step with a level name saved in LogLevelStore. On startup,
 * the saved name is applied to the running hierarchy. When a new name arrives, it is compared with
 * the root level's current name; only if they differ is it saved to the store and then applied. A
 * name that does not parse is logged as an error and leaves the runtime level unchanged, although
 * it has already been stored.
 */
using System;
using System.Linq;
using System.Reflection;

using log4net;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.LoggingService.Client
{
    internal static class LogLevelUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void UpdateLocalLogLevelsIfDifferent(string logLevel)
        {
            if (IsLogLevelDifferent(logLevel))
            {
                UpdateLocalLogLevels(logLevel);
            }
        }

        public static void SetLogLevelOnStartup()
        {
            var logLevelStore = new LogLevelStore();

            UpdateRuntimeLogLevel(logLevelStore.GetLoglevel());
        }

        private static bool IsLogLevelDifferent(string logLevel)
        {
            Hierarchy currentLoggingLevelHierarchy = (Hierarchy)LogManager.GetRepository();

            // This is an exact, case-sensitive name match, so "debug" compared with a root level
            // named "DEBUG" counts as different and triggers an update.
            return currentLoggingLevelHierarchy.Root.Level.Name != logLevel;
        }

        private static bool TryParseLogLevel(string logLevelString, out Level logLevel)
        {
            try
            {
                logLevel = ParseLogLevel(logLevelString);
                return true;
            }
            catch (Exception)
            {
                Log.Error("Could not parse log level: " + logLevelString);
                logLevel = null;
                return false;
            }
        }

        private static Level ParseLogLevel(string logLevel)
        {
            var rep = LoggerManager.GetAllRepositories().FirstOrDefault();
            if (rep == null)
            {
                throw new Exception("No logging repositories defined");
            }

            // An unknown name gives null here, which becomes the ArgumentException below;
            // TryParseLogLevel then turns it into a false result.
            var level = rep.LevelMap[logLevel];
            if (level == null)
            {
                throw new ArgumentException("Invalid logging level specified: " + logLevel);
            }

            return level;
        }

        private static void UpdateLocalLogLevels(string logLevel)
        {
            // Logged at Fatal, so the message is written whatever the current threshold is.
            Log.Fatal("changing local log level to " + logLevel);

            UpdateLogLevelSetting(logLevel);
            UpdateRuntimeLogLevel(logLevel);
        }

        private static void UpdateLogLevelSetting(string logLevel)
        {
            var logLevelStore = new LogLevelStore();
            logLevelStore.SetLogLevel(logLevel);
        }

        private static void UpdateRuntimeLogLevel(string logLevelString)
        {
            var h = (Hierarchy)LogManager.GetRepository();
            if (TryParseLogLevel(logLevelString, out var level))
            {
                h.Root.Level = level;
                // Notifies the hierarchy's configuration-changed subscribers after the root level
                // is replaced.
                h.RaiseConfigurationChanged(EventArgs.Empty);
            }
        }
    }
}
