/*
 * Owns the Serilog LoggingLevelSwitch that sets the minimum level at runtime; the switch starts at
 * Information. SetLogLevelOnStartup points the internal logger at the static Serilog logger,
 * lowers the switch to Debug and returns it for wiring into the logger configuration.
 * UpdateLocalLogLevelsIfDifferent looks a level name up in a case-insensitive map and changes the
 * switch only when the level differs. An unknown name falls back to Error. "Off" maps to one step
 * above Fatal, so no event passes the switch.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.IoT.Common.Logging
{
    public static class LogLevelUpdater
    {
        private static ILogger Log;
        public static readonly LoggingLevelSwitch LevelSwitch;
        public static readonly Dictionary<string, LogEventLevel> LogLevelMap;
        /// <summary>
        /// Fatal is the highest defined level, so this value sits above all of them and filters out
        /// every event.
        /// </summary>
        private const LogEventLevel LogEventLevelOFF = LogEventLevel.Fatal + 1; // no Off level by default

        static LogLevelUpdater()
        {
            Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

            LevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

            // Case-insensitive lookup, so "warn", "WARNING" and "Warning" all map to Warning.
            LogLevelMap = new Dictionary<string, LogEventLevel>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"Verbose", LogEventLevel.Verbose},
                {"Debug", LogEventLevel.Debug},
                {"Info", LogEventLevel.Information},
                {"Information", LogEventLevel.Information},
                {"Warn", LogEventLevel.Warning},
                {"Warning", LogEventLevel.Warning},
                {"Error", LogEventLevel.Error},
                {"Fatal", LogEventLevel.Fatal},
                {"Off", LogEventLevelOFF}
            };
        }

        public static LoggingLevelSwitch SetLogLevelOnStartup()
        {
            // Replaces the lazy logger with a context logger taken from the static Serilog logger
            // as it stands at this call.
            Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
            UpdateLocalLogLevelsToDebug();
            return LevelSwitch;
        }

        /// <summary>
        /// Update the log levels on the device if different
        /// </summary>
        public static void UpdateLocalLogLevelsIfDifferent(string logLevel)
        {
            if (!TryParseLogLevel(logLevel, out var logEventLevel))
            {
                // A null name also ends up here, because TryGetValue throws on a null key and
                // TryParseLogLevel catches it. By this point TryParseLogLevel has already logged
                // an Error.
                Log.Fatal("Log level update failed. Could not parse: {logLevelString}. Using Error level", logLevel);
                logEventLevel = LogEventLevel.Error;
            }

            if (LevelSwitch.MinimumLevel != logEventLevel)
            {
                UpdateRuntimeLogLevel(logEventLevel);
            }
        }


        public static void UpdateLocalLogLevelsToDebug()
        {
            var logEventLevel = LogEventLevel.Debug;

            if (LevelSwitch.MinimumLevel != logEventLevel)
            {
                UpdateRuntimeLogLevel(logEventLevel);
            }
        }

        private static void UpdateRuntimeLogLevel(LogEventLevel logLevel)
        {
            // Enum.ToString on Fatal + 1 gives the number "6" rather than a name, so Off gets its
            // label by hand.
            var logLevelString = logLevel.ToString();
            if (logLevel == LogEventLevelOFF)
            {
                logLevelString = "Off";
            }

            // The announcement must pass the filter that is active when it is written. Leaving
            // Off, the switch changes first and the message goes out at the new level (Off to
            // Information writes at Information). Otherwise the message goes out at the old level
            // before the change (Debug to Off writes at Debug, then silences everything).
            if (LevelSwitch.MinimumLevel == LogEventLevelOFF)
            {
                LevelSwitch.MinimumLevel = logLevel;
                Log.Write(LevelSwitch.MinimumLevel, "Setting log level to {LogLevel}", logLevelString);
            }
            else
            {
                Log.Write(LevelSwitch.MinimumLevel, "Setting log level to {LogLevel}", logLevelString);
                LevelSwitch.MinimumLevel = logLevel;
            }
        }

        private static bool TryParseLogLevel(string logLevelString, out LogEventLevel logLevel)
        {
            try
            {
                logLevel = ParseLogLevel(logLevelString);
                return true;
            }
            catch (Exception)
            {
                Log.Error("Could not parse log level: {LogLevelString}", logLevelString);
                logLevel = default;
                return false;
            }
        }

        private static LogEventLevel ParseLogLevel(string logLevel)
        {
            // A missing key is turned into an ArgumentException so that TryParseLogLevel has a
            // single failure path to catch.
            var success = LogLevelMap.TryGetValue(logLevel, out var parsedLogLevel);
            if (!success)
            {
                throw new ArgumentException($"Invalid logging level specified: {logLevel}");
            }
            return parsedLogLevel;
        }
    }
}
