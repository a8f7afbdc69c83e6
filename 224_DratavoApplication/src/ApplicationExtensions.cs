/*
 * Registers Microsoft.Extensions.Logging on a service collection so that every logger it creates
 * writes through one given Serilog logger.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace Dratavo.Application
{
    public static class ApplicationExtensions
    {
        public static IServiceCollection AddSerilogLogging(this IServiceCollection services, ILogger logger)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            return services.AddLogging(config =>
            {
                // With dispose set to false, the caller keeps ownership of the Serilog logger, so
                // disposing the logging setup does not close it.
                Serilog.SerilogLoggingBuilderExtensions.AddSerilog(config, logger, dispose: false);
            });
        }
    }
}
