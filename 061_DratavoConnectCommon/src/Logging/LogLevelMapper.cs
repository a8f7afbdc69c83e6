/*
 * Converts level names from Serilog-style spellings to the upper-case strings in LogLevelString,
 * which also derives "-count" header names from those strings.
 */
namespace Dratavo.Connect.Common.Logging;

public class LogLevelMapper
{
    public static string MapToLegacyFormat(string logLevel)
    {
        if (string.IsNullOrEmpty(logLevel))
        {
            return null;
        }

        // Matching is case-sensitive: "Warning" gives "WARN", but "warning" misses every arm and
        // becomes "WARNING"; unlisted names such as "Off" come back upper-cased as "OFF".
        return logLevel switch
        {
            "Verbose" => LogLevelString.Debug,
            "Debug" => LogLevelString.Debug,
            "Info" => LogLevelString.Info,
            "Information" => LogLevelString.Info,
            "Warn" => LogLevelString.Warn,
            "Warning" => LogLevelString.Warn,
            "Error" => LogLevelString.Error,
            "Fatal" => LogLevelString.Fatal,
            _ => logLevel.ToUpper()
        };
    }
}

public static class LogLevelString
{
    public const string Debug = "DEBUG";
    public const string Info = "INFO";
    public const string Error = "ERROR";
    public const string Warn = "WARN";
    public const string Fatal = "FATAL";

    public static readonly string[] AllLevels = [Debug, Info, Warn, Error, Fatal];

    /// <summary>
    /// Depends on AllLevels being declared above it, because static fields initialize in text
    /// order; the set holds names such as "debug-count" and "fatal-count".
    /// </summary>
    public static readonly HashSet<string> AllLevelCountHeadersHashed = new (AllLevels.Select(x => BuildLevelCountHeaderName(x)));

    public static string BuildLevelCountHeaderName(string level)
    {
        return level.ToLower() + "-count";
    }
}
