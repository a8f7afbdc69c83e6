namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Enum for Config Database Purposes
/// </summary>
public enum ConfigDatabasePurposes
{
    /// <summary>
    /// For MS
    /// </summary>
    Ms = 1,

    /// <summary>
    /// For Historical
    /// </summary>
    Historical = 2,

    /// <summary>
    /// To store logs for MS
    /// </summary>
    LoggingForMs = 3,

    /// <summary>
    /// To store logs for LS
    /// </summary>
    LoggingForLs = 4,
}
