/*
 * Contract for a log sink that receives an already formatted message together with its level.
 */
namespace Dratavo.RemoteControl.Logging
{
    public interface ILogger
    {
        void Log(string message, Logger.LogLevel level);
    }
}
