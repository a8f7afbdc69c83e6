namespace Dratavo.Connect.Common.Logging;

using System.IO;
using System.Text;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Settings.Configuration;

/// <summary>
/// Helper class for configuring Serilog for Connect components.
/// </summary>
public static class SerilogConfigHelper
{
    /// <summary>
    /// Configures Serilog in the specified configuration.
    /// </summary>
    /// <param name="componentId">The component (sink) id that is to be used for logging.</param>
    /// <param name="configuration">The configuration.</param>
    public static void ConfigureForConnectComponent(string componentId, IConfigurationRoot configuration)
    {
        // ControlledBy comes after ReadFrom so the shared switch decides the minimum level even
        // when configuration sets one.
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .MinimumLevel.ControlledBy(LogLevelUpdater.LevelSwitch)
            .Enrich.WithProperty("ComponentId", componentId)
            .CreateLogger();

        // Must follow the global logger assignment, as it reads Serilog.Log for its own context
        // logger and starts at Debug.
        LogLevelUpdater.SetLogLevelOnStartup();
    }

    /// <summary>
    /// Configures Serilog in the specified configuration for use in diagonstic/verification purposes.
    /// This method can be used to quickly configure Serilog in a console application for regular diagnostic verification purposes.
    /// </summary>
    /// <param name="componentId">The component (sink) id that is to be used for logging.</param>
    /// <param name="configuration">The configuration.</param>
    public static void ConfigureForConnectComponentValidation(string componentId, IConfigurationRoot configuration)
    {
        // The configuration argument is not read; output is console only at Debug, and the shared
        // level switch is not used.
        Serilog.Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(LogEventLevel.Debug)
            .Enrich.WithProperty("ComponentId", componentId)
            .Enrich.WithThreadId()
            .CreateLogger();
    }

    public static string FrontendSectionName = "SerilogFrontend";
    public static string TracesSectionName = "SerilogTraces";

    public static ILogger FrontendLogger { get; private set; }
    public static void ConfigureFrontendLogger(IConfigurationRoot configuration)
    {
        // Reads only the "SerilogFrontend" section, and the result is not assigned to the global
        // logger.
        FrontendLogger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration, FrontendSectionName)
            .CreateLogger();
    }

    public static ILogger TracesLogger { get; private set; }
    public static void ConfigureTracesLogger(IConfigurationRoot configuration)
    {
        TracesLogger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration, TracesSectionName)
            .CreateLogger();
    }

    /// <summary>
    /// Builds a separate logger from a JSON string; any parse or sink error comes back as a failure
    /// result instead of throwing.
    /// </summary>
    public static Result<ILogger> CreateLoggerFromJson(string json)
    {
        try {
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
            var configuration = new ConfigurationBuilder()
                .AddJsonStream(stream)
                .Build();

            // A null section name makes Serilog read its settings from the JSON root instead of a
            // "Serilog" section.
            var configOptions = new ConfigurationReaderOptions { SectionName = null };
            var logger = new LoggerConfiguration()
                    .ReadFrom.Configuration(configuration, configOptions)
                    .CreateLogger();

            return Result<ILogger>.Success(logger);
        } catch (Exception ex) {
            return Result<ILogger>.Failure(ex);
        }
    }
}
