/*
 * Log levels whose values rise from DEBUG at 0 to OFF at 5.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    public enum LoggingLevels
    {
        DEBUG = 0,
        INFO = 1,
        WARN = 2,
        ERROR = 3,
        FATAL = 4,
        OFF = 5
    }
}
