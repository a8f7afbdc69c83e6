using Serilog;

namespace Dratavo.Connect.ManagementServer.Services.Logging;

/// <summary>
/// Sets up the Serilog sinks of external integrations and hands out context loggers that write to
/// them.
/// </summary>
public interface IExternalIntegrationLoggerService
{
    /// <summary>
    /// Reads the current settings from the service and
    /// 	(1) creates the required external sinks
    /// 	(2) Configures the corresponding context loggers
    /// To be called by the service's constructor
    /// </summary>
    void ConfigureExternalIntegrationLoggers();

    /// <summary>
    /// Creates a logger with a 'Context' property <paramref name="T">T</paramref>, where T is the type of the class that created it
    /// and its external sink(s).
    /// </summary>
    /// <typeparam name="T">The generic type parameter to be used with ForContext(. We'll use the class that creates the logger</typeparam>
    /// <param name="loggerType">The type of logger</param>
    /// <returns>A context ILogger of type <paramref name="T">T</paramref> </returns>
    ILogger CreateLoggerWithContext<T>(ExternalIntegrationLoggerType loggerType);
}
