/*
 * Applies a stored log level to the log4net root logger at startup, or falls back to INFO when the
 * stored value cannot be parsed. Changing the level goes through UpdateLocalLogLevelsIfDifferent.
 * That path skips any change when the root logger already has the requested name. Otherwise it
 * parses the name, saves it through LogLevelStore, restarts Log4NetConfigurator and sets the root
 * level on the shared log4net hierarchy.
 */
namespace Dratavo.IoT.NetStandardCommon.Logging
{
    using System;
    using System.Linq;
    using System.Reflection;
    using log4net;
    using log4net.Core;
    using log4net.Repository.Hierarchy;
    using Dratavo.IoT.NetStandardCommon.LocalSettings;

    public static class LogLevelUpdater
    {
        /// <summary>
        /// Wrapped and handed to each LogLevelStore so the store reports through this class's
        /// logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void SetLogLevelOnStartup()
        {
            var logLevelStore = new LogLevelStore(WrappingExtensions.Wrap(Log));

            // A parse failure, including the case with no repository, has already logged an error
            // before this fallback runs.
            if (TryParseLogLevel(logLevelStore.GetLoglevel(), out var logLevel))
            {
                UpdateRuntimeLogLevel(logLevel);
            }
            else
            {
                Log.Warn("Changing log level to INFO");
                UpdateLocalLogLevelsIfDifferent(Level.Info.ToString());
            }
        }

        private static void UpdateRuntimeLogLevel(Level logLevel)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.Level = logLevel;
            // Tells hierarchy listeners that the configuration changed after the root level is
            // set.
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }

        public static void UpdateLocalLogLevelsIfDifferent(string logLevel)
        {
            if (IsLogLevelDifferent(logLevel))
            {
                UpdateLocalLogLevels(logLevel);
            }
        }

        private static bool IsLogLevelDifferent(string logLevel)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // Plain string comparison, so "info" against a root named "INFO" counts as different
            // and triggers an update.
            return hierarchy.Root.Level.Name != logLevel;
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
            }

            return false;
        }

        private static Level ParseLogLevel(string logLevel)
        {
            // Only the first repository's level map is consulted.
            var loggerRepository = LoggerManager.GetAllRepositories().FirstOrDefault();

            if (loggerRepository == null)
            {
                throw new Exception("No logging repositories defined");
            }

            var level = loggerRepository.LevelMap[logLevel];

            // The level map yields null for an unknown name, so that case is turned into an
            // exception here; TryParseLogLevel catches both this and the throw above.
            if (level == null)
            {
                throw new ArgumentException("Invalid logging level specified: " + logLevel);
            }

            return level;
        }

        private static void UpdateLocalLogLevels(string logLevelString)
        {
            if (!TryParseLogLevel(logLevelString, out var logLevel))
            {
                Log.Fatal("Log level update failed. Could not parse: " + logLevelString);
                return;
            }

            // Going to Off, the fatal-level notice is written before the change so it can still be
            // emitted.
            if (logLevel == Level.Off)
            {
                Log.Fatal("changing local log level to " + logLevelString);
            }

            UpdateLogLevelSetting(logLevelString);
            // The root level is set after the restart so the parsed level is the one left in
            // effect.
            Log4NetConfigurator.Restart();
            UpdateRuntimeLogLevel(logLevel);

            // For any other level, the notice is written after the change, at the new level.
            if (logLevel != Level.Off)
            {
                Log.Fatal("changing local log level to " + logLevelString);
            }
        }

        private static void UpdateLogLevelSetting(string logLevel)
        {
            var logLevelStore = new LogLevelStore(WrappingExtensions.Wrap(Log));
            logLevelStore.SetLogLevel(logLevel);
        }
    }
}
