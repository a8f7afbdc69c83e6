/*
 * Turns level names into upper-case legacy strings, and returns null for null or empty input.
 */
namespace Dratavo.IoT.Common.Logging
{
    public class LogLevelMapper
    {
        public static string MapToLegacyFormat(string logLevel)
        {
            if (string.IsNullOrEmpty(logLevel))
            {
                return null;
            }

            // Only the exact spellings listed get remapped. For example, "Information" becomes
            // "INFO", while an unlisted "Trace" falls through to ToUpper and becomes "TRACE".
            var result = logLevel switch
            {
                "Verbose" => "DEBUG",
                "Debug" => "DEBUG",
                "Info" => "INFO",
                "Information" => "INFO",
                "Warn" => "WARN",
                "Warning" => "WARN",
                "Error" => "ERROR",
                "Fatal" => "FATAL",
                _ => logLevel.ToUpper()
            };

            return result;
        }
    }
}
