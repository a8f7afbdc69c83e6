using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.FileStoreService.ConfigurationProviders;

/// <summary>
/// Extension methods for adding <see cref="EntityFrameworkConfigurationSource"/>.
/// </summary>
public static class EntityFrameworkExtensions
{
    /// <summary>
    /// Adds an Entity Framework configuration source to
    /// <paramref name="builder"/>.
    /// </summary>
    /// <param name="builder">The <see cref="IConfigurationBuilder"/> to add to.</param>
    /// <param name="optionsAction">Configures the source.</param>
    /// <returns>The <see cref="IConfigurationBuilder"/>.</returns>
    public static IConfigurationBuilder AddConfigurationFromDb(
        this IConfigurationBuilder builder,
        Action<DbContextOptionsBuilder> optionsAction
    )
    {
        // Later sources override keys from earlier ones, so where this is added decides
        // precedence.
        return builder.Add(new EntityFrameworkConfigurationSource(optionsAction));
    }
}
