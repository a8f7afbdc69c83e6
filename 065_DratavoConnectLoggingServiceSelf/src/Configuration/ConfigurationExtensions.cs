/*
 * Lets startup code register the database-backed settings on a builder; sources added after it
 * override any keys it supplies.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.LoggingService.SelfHost.Configuration
{
    public static class ConfigurationExtensions
    {
        public static IConfigurationBuilder AddConfigurationFromDb(this IConfigurationBuilder builder, string connectionString)
        {
            return builder.Add(new AdoAppConfigurationSource(connectionString));
        }
    }
}
