/*
 * Builds Serilog loggers and resolves paths under the machine-wide application data folder.
 * CreateApplicationLogger uses both to make a Debug-level logger with thread enrichment, a console
 * sink and a rolling file sink under that folder.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;

namespace Dratavo.Application
{
    public static class ApplicationUtils
    {
        public static string GetProgramDataRelativePath(params string[] relativePath)
        {
            // GetFullPath resolves segments such as ".."; a rooted element in relativePath makes
            // Path.Combine drop the parts before it.
            return Path.GetFullPath(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Path.Combine(relativePath)));
        }

        public static ILogger CreateApplicationLogger(
            string applicationName, params string[] programDataRelativeDirectoryPath)

        {
            // Example: ("App", "Dratavo") logs to CommonApplicationData/Dratavo/App/App.log. The
            // console sink accepts Verbose, but the Debug minimum level filters events first.
            return CreateSerilogLogger(config => config
                .MinimumLevel
                .Debug()
                .Enrich
                .WithThreadId()
                .Enrich
                .WithThreadName()
                .WriteTo
                .Console(LogEventLevel.Verbose, outputTemplate:
                    "[{Timestamp:HH:mm:ss:fff} {Level:u3} ({ThreadId}) " +
                    "'{ThreadName}'] {Message:lj}{NewLine}{Exception}")
                .AddDefaultFileLogging(
                    Path.Combine(
                        GetProgramDataRelativePath(programDataRelativeDirectoryPath),
                        applicationName, applicationName + ".log")));
        }

        public static ILogger CreateSerilogLogger(Action<LoggerConfiguration> configurator)
        {
            if (configurator == null)
            {
                throw new ArgumentNullException(nameof(configurator));
            }

            var configuration = new LoggerConfiguration();
            // The configurator fills a fresh configuration before CreateLogger runs, so each call
            // yields an independent logger.
            configurator(configuration);
            return configuration.CreateLogger();
        }
    }
}
