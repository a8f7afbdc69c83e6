/*
 * Extension helpers that attach the default file sink to a Serilog configuration and expose a
 * Serilog logger through the Microsoft.Extensions.Logging ILogger interface.
 */
using System;
using Serilog;
using Serilog.Formatting.Compact;
using Serilog.Extensions.Logging;

namespace Dratavo.Application
{
    public static class SerilogExtensions
    {
        public static LoggerConfiguration AddDefaultFileLogging(
            this LoggerConfiguration configuration, string logFilePath)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (string.IsNullOrWhiteSpace(logFilePath))
            {
                throw new ArgumentException(nameof(logFilePath));
            }

            // Writes compact JSON with rendered messages and starts a new file each day or on
            // reaching 1 GiB, keeping at most 31 files so older ones are removed.
            configuration.WriteTo.File(
                new RenderedCompactJsonFormatter(),
                logFilePath,
                fileSizeLimitBytes: 1073741824,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 31);

            // Returning the same configuration lets callers keep chaining, as
            // CreateApplicationLogger does.
            return configuration;
        }

        public static Microsoft.Extensions.Logging.ILogger CreateDotNetLogger(this ILogger logger, string stream)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (string.IsNullOrWhiteSpace(stream))
            {
                throw new ArgumentException(nameof(stream));
            }

            // Each call creates a new provider around the logger; stream becomes the category name
            // of the returned logger.
            return new SerilogLoggerProvider(logger).CreateLogger(stream);
        }
    }
}
