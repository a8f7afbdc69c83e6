namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The system logging level (setting "LoggingConfig").
/// </summary>
public class LoggingConfig
{
    public LoggingLevels SystemLoggingLevel { get; set; }
}
