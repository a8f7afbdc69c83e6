/*
 * Sets up a web host with an optional appsettings.json, Kestrel bound to configuration, and
 * Serilog logging to the console and to rolling files. SetupSerilog checks its arguments as soon
 * as it is called, but only builds the logger inside a ConfigureServices callback, where the host
 * configuration is available. Log files go under the machine-wide application data folder, then
 * the given relative segments, then a folder named after the application.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Dratavo.NetCore.Web.Extended
{
    /// <summary>
    /// Default hosting extension helpers for ExtendedWebHostingExtensions.cs
    /// </summary>
    public static class ExtendedWebHostingExtensions
    {
        /// <summary>
        /// Configuration is added first, so the Kestrel and Serilog callbacks can read
        /// appsettings.json values through context.Configuration.
        /// </summary>
        public static IWebHostBuilder ConfigureDefaultKestrelHost(
            this IWebHostBuilder builder,
            string applicationName,
            params string[] programDataRelativeDirectoryPath)
        {
            return builder
                .ConfigureAppConfiguration((ctx, config) =>
                {
                    // Optional (true) means a missing file is not an error, and the second true
                    // reloads the configuration when the file changes.
                    config.AddJsonFile("appsettings.json", true, true);
                })
                .ConfigureKestrel()
                .SetupSerilog(applicationName, programDataRelativeDirectoryPath);
        }

        /// <summary>
        /// Uses Kestrel with the endpoints, certificates and limits of the "Kestrel" configuration section.
        /// </summary>
        private static IWebHostBuilder ConfigureKestrel(this IWebHostBuilder builder)
        {
            return builder.UseKestrel((context, options) => options.Configure(context.Configuration.GetSection("Kestrel")));
        }

        /// <summary>
        /// Setup Serilog for WebHost application
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="programDataRelativeDirectoryPath">The path from ProgramData folder to use for generating log files.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static IWebHostBuilder SetupSerilog(
            this IWebHostBuilder builder,
            string applicationName,
            params string[] programDataRelativeDirectoryPath)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The name is used as both a folder name and a file name, so an empty or whitespace
            // name is rejected.
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                throw new ArgumentException(nameof(applicationName));
            }

            // Serilog.AspNetCore no longer extends IWebHostBuilder; the logger is registered on its services instead.
            builder.ConfigureServices((context, services) => services.AddSerilog(configuration =>
            {
                var logLevel = Serilog.Events.LogEventLevel.Information;
                // A value such as "Warning" gives Warning. Enum.TryParse is case-sensitive here,
                // so "warning" fails and the level falls back to Information. A missing value also
                // leaves it at Information.
                string logLevelConfigValue = context.Configuration["Logging:LogLevel"];

                if (!string.IsNullOrWhiteSpace(logLevelConfigValue)
                    && !Enum.TryParse(logLevelConfigValue, out logLevel))
                {
                    // This reset is needed because a failed TryParse sets the out value to 0,
                    // which is Verbose, not Information.
                    logLevel = Serilog.Events.LogEventLevel.Information;
                }

                // The Microsoft and System sources are held at Warning, but the more specific
                // Microsoft.AspNetCore.Authentication override brings that source back to the
                // configured level. Both sinks accept Verbose, so only these minimum levels filter
                // events.
                configuration
                    .MinimumLevel.Is(logLevel)
                    .Enrich
                    .WithThreadId()
                    .Enrich
                    .WithThreadName()
                    .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                    .MinimumLevel.Override("System", Serilog.Events.LogEventLevel.Warning)
                    .MinimumLevel.Override("Microsoft.AspNetCore.Authentication", logLevel)
                    .WriteTo
                    .Console(
                        Serilog.Events.LogEventLevel.Verbose,
                        outputTemplate: "[{Timestamp:HH:mm:ss:fff} {Level:u3} ({ThreadId}) '{ThreadName}'] {Message:lj}{NewLine}{Exception}",
                        theme: Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme.Literate)
                    .WriteTo
                    .File(
                        new Serilog.Formatting.Compact.RenderedCompactJsonFormatter(),
                        Path.Combine(
                            GetProgramDataRelativePath(programDataRelativeDirectoryPath),
                            applicationName,
                            applicationName + ".log"),
                        Serilog.Events.LogEventLevel.Verbose,
                        rollOnFileSizeLimit: true,
                        fileSizeLimitBytes: 1L << 30, // 1 GB
                        rollingInterval: Serilog.RollingInterval.Day,
                        retainedFileCountLimit: 31);
            }));

            return builder;
        }

        /// <summary>
        /// Extends the path from ProgramData folder to use for generating log files.
        /// </summary>
        /// <param name="relativePath">The path from ProgramData folder to use for generating log files.</param>
        private static string GetProgramDataRelativePath(params string[] relativePath)
        {
            // For example, on Windows the segments "Dratavo", "Logs" give
            // C:\ProgramData\Dratavo\Logs. With no segments, Path.Combine returns an empty string,
            // so the logs go directly into the common folder. GetFullPath resolves any ".."
            // segments.
            return Path.GetFullPath(
                Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.CommonApplicationData),
                    Path.Combine(relativePath)));
        }
    }
}
