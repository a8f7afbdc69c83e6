/*
 * Log levels in rising severity from DEBUG to FATAL, with OFF last.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public enum LoggingLevels
    {
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL,
        OFF
    }
}
