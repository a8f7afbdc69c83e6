/*
 * A sink that accepts every message and writes nothing anywhere.
 */
namespace Dratavo.RemoteControl.Logging.Loggers
{
    public class DebugLogger : ILogger
    {
        public void Log(string message, Logger.LogLevel level)
        {
        }
    }
}
