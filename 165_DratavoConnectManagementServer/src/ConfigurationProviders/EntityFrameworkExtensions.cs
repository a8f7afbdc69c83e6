using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.ManagementServer.ConfigurationProviders;

public static class EntityFrameworkExtensions
{
    /// <summary>
    /// Adds the ApplicationConfigs table of the main database as a configuration source.
    /// </summary>
    public static IConfigurationBuilder AddConfigurationFromDb(this IConfigurationBuilder builder, Action<DbContextOptionsBuilder> optionsAction)
    {
        return builder.Add(new EntityFrameworkConfigurationSource(optionsAction));
    }

    /// <summary>
    /// The type name of the first provider behind a chained configuration, e.g.
    /// "JsonConfigurationProvider" for a configuration built from a JSON file.
    /// </summary>
    public static string? GetProviderName(this ChainedConfigurationProvider provider)
    {
        return (provider.Configuration as IConfigurationRoot)?.Providers.FirstOrDefault()?.GetType().Name;
    }
}
