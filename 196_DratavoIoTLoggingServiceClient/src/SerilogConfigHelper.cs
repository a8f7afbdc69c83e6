/*
 * Configures the process-wide Serilog logger in one of two modes, and separately builds two more
 * loggers from their own configuration sections. The component mode reads sinks from
 * configuration, tags every event with the component id, and ties the minimum level to
 * LogLevelUpdater's switch so levels can change at runtime. The validation mode writes Debug and
 * above only to the console, with thread ids.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.LoggingService.Client
{
    public static class SerilogConfigHelper
    {
        /// <summary>
        /// These section names are public and mutable, and they are read when the configure methods
        /// run, so any change must come before those calls.
        /// </summary>
        public static string FrontendSectionName = "SerilogFrontend";
        public static string TracesSectionName = "SerilogTraces";

        public static ILogger FrontendLogger { get; private set; }
        public static ILogger TracesLogger { get; private set; }

        public static void ConfigureForConnectComponent(string componentId, IConfigurationRoot configuration)
        {
            Log.Logger = new LoggerConfiguration()
               .ReadFrom.Configuration(configuration)
               .MinimumLevel.ControlledBy(LogLevelUpdater.LevelSwitch)
               .Enrich.WithProperty("ComponentId", componentId)
               .CreateLogger();

            LogLevelUpdater.SetLogLevelOnStartup();
        }

        public static void ConfigureForConnectComponentValidation(string componentId, IConfigurationRoot configuration)
        {
            Log.Logger = new LoggerConfiguration()
               .MinimumLevel.Debug()
               .WriteTo.Console(LogEventLevel.Debug, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
               .Enrich.WithProperty("ComponentId", componentId)
               .Enrich.WithThreadId()
               .CreateLogger();
        }

        /// <summary>
        /// The frontend and traces loggers are independent of Log.Logger and stay null until their
        /// configure methods are called.
        /// </summary>
        public static void ConfigureFrontendLogger(IConfigurationRoot configuration)  =>
        FrontendLogger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration, FrontendSectionName)
            .CreateLogger();

        public static void ConfigureTracesLogger(IConfigurationRoot configuration) =>
            TracesLogger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration, TracesSectionName)
                .CreateLogger();
    }
}
