namespace Dratavo.Connect.LoggingService.Models;

/// <summary>
/// Logging service common constants that can be shared throughout the process.
/// </summary>
public static class LsCommonConstants
{
    /// <summary>Default port. Used by the service IO stream.</summary>
    public const int DefaultPort = 1234;

    /// <summary>Key for ls_listen_port.</summary>
    public const string LsListenPort = "ls_listen_port";

    /// <summary>Key for host address.</summary>
    public const string HostAddress = "hostaddress";

    /// <summary>Key for Sql Command Timeout In Sec.</summary>
    public const string SqlCommandTimeoutInSec = "sqlCommandTimeoutInSec";

    /// <summary>Key for telemetry settings.</summary>
    public const string TelemetrySettings = "telemetrySettings";

    /// <summary>Array of keys migrated from file to database.</summary>
    public static string[] MigratedFromJsonFileToDb = [LsListenPort, HostAddress, SqlCommandTimeoutInSec, TelemetrySettings];
}
