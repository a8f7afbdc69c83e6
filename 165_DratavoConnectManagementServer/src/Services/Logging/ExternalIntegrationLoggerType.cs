namespace Dratavo.Connect.ManagementServer.Services.Logging;

/// <summary>
/// Defines the types of external integration loggers supported by the system.
/// </summary>
public enum ExternalIntegrationLoggerType
{
    /// <summary>
    /// Google Cloud logger for GoogleCloudPubSub service
    /// </summary>
    GoogleCloud
}
