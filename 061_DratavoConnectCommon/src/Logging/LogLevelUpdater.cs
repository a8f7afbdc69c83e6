/*
 * Holds the process-wide Serilog LoggingLevelSwitch and changes its minimum level at run time from
 * level names. SerilogConfigHelper binds the global logger to LevelSwitch and then calls
 * SetLogLevelOnStartup, which swaps in a context logger and sets Debug. After that,
 * UpdateLocalLogLevelsIfDifferent parses a name through LogLevelMap and changes the switch only
 * when the parsed level differs.
 */
namespace Dratavo.Connect.Common.Logging;

using System;
using System.Collections.Generic;
using System.Reflection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

public static class LogLevelUpdater
{
    private static ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    const LogEventLevel LogEventLevelOFF = (LogEventLevel)6; // Hack as Off not being recognized

    /// <summary>
    /// Serilog has ability to adjust which level we want things logged, we want to use this to update logging on the fly
    /// </summary>
    public static readonly LoggingLevelSwitch LevelSwitch = new();

    /// <summary>
    /// Serilog has a predefined list of values, we limit these to only be done through command line or server property settings
    /// </summary>
    public static readonly Dictionary<string, LogEventLevel> LogLevelMap = new(StringComparer.InvariantCultureIgnoreCase)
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

    public static LoggingLevelSwitch SetLogLevelOnStartup()
    {
        Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        UpdateLocalLogLevelsToDebug();
        return LevelSwitch;
    }

    public static void UpdateLocalLogLevelsIfDifferent(string logLevel)
    {
        // An unknown or null name is reported at Fatal, and the switch moves to Error instead of
        // staying where it was.
        if (!TryParseLogLevel(logLevel, out var parseResult))
        {
            Log.Fatal("Log level update failed. Could not parse: {logLevelString}. Using Error level", logLevel);
            parseResult = LogEventLevel.Error;
        }

        if (LevelSwitch.MinimumLevel != parseResult)
        {
            UpdateRuntimeLogLevel(parseResult);
        }
    }

    public static void UpdateLocalLogLevelsToDebug()
    {
        var parseResult = LogEventLevel.Debug;
        if (LevelSwitch.MinimumLevel != parseResult)
        {
            UpdateRuntimeLogLevel(parseResult);
        }
    }

    private static void UpdateRuntimeLogLevel(LogEventLevel logLevel)
    {
        var readableLogLevel = logLevel.ToString();
        // The cast value has no named enum member, so ToString would print its number; the
        // readable text is set by hand.
        if (logLevel == LogEventLevelOFF)
        {
            readableLogLevel = "Off";
        }

        // The announcement is written at whichever of the old and new levels is not Off, so the
        // switch lets it through. Going from Debug to Error, it is written at Debug before the
        // level rises. Leaving Off, the switch drops first and the message is written at the new
        // level.
        if (LevelSwitch.MinimumLevel == LogEventLevelOFF)
        {
            LevelSwitch.MinimumLevel = logLevel;
            Log.Write(LevelSwitch.MinimumLevel, "Setting log level to {LogLevel}", readableLogLevel);
        }
        else
        {
            Log.Write(LevelSwitch.MinimumLevel, "Setting log level to {LogLevel}", readableLogLevel);
            LevelSwitch.MinimumLevel = logLevel;
        }
    }

    /// <summary>
    /// ParseLogLevel throws for names missing from the map, and a null name throws from the
    /// dictionary lookup; both cases end here as false, with Verbose as the out value.
    /// </summary>
    private static bool TryParseLogLevel(string logLevelString, out LogEventLevel logLevel)
    {
        try
        {
            logLevel = ParseLogLevel(logLevelString);
            return true;
        }
        catch (Exception e)
        {
            Log.Error("Could not parse log level: {LogLevelString}", logLevelString);
            logLevel = LogEventLevel.Verbose;
            return false;
        }
    }

    private static LogEventLevel ParseLogLevel(string logLevel)
    {
        if (!LogLevelMap.TryGetValue(logLevel, out var logLevelValue))
            throw new ArgumentException($"Invalid logging level specified: {logLevel}");

        return logLevelValue;
    }
}
