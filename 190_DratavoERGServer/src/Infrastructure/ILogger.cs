namespace Dratavo.ERG.Infrastructure
{
    /// <summary>
    /// Writes a log line.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
    }
}
