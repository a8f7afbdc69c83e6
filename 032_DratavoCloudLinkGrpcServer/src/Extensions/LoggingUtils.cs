/*
 * Builds a Microsoft.Extensions.Logging logger backed by Serilog, with its sinks and levels read
 * from the web host's configuration.
 */
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using Serilog.Settings.Configuration;

namespace Dratavo.CloudLink.GrpcServer.Extensions
{
    public static class LoggingUtils
    {
        /// <summary>
        /// Generate Logger creation.
        /// </summary>
        /// <param name="webHostBuilder">Web Host builder.</param>
        /// <returns>Returns ILogger.</returns>
        public static Microsoft.Extensions.Logging.ILogger CloudLinkLogger(Microsoft.AspNetCore.Hosting.WebHostBuilderContext webHostBuilder)
        {
            // Each call builds a new Serilog logger and provider. The null cast only selects the
            // ReadFrom.Configuration overload that takes reader options.
            return new SerilogLoggerProvider(new LoggerConfiguration().ReadFrom.Configuration(
                webHostBuilder.Configuration, (ConfigurationReaderOptions)null).CreateLogger()).CreateLogger("CloudLinkAgent-Communication");
        }
    }
}
