using Microsoft.Extensions.DependencyInjection;
using System;

namespace Dratavo.Connect.CloudLinkIntegration;

/// <summary>
/// Represents a set of extension methods for registering and initializing Cloud Link integration services.
/// </summary>
public static class ServiceExtensions
{
    /// <summary>
    /// Adds Cloud Link integration services to the specified <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection with Cloud Link integration services added.</returns>
    public static IServiceCollection AddCloudLinkIntegration(this IServiceCollection services)
    {
        // Registered as a singleton so the state set by Initialize is the state every consumer
        // sees.
        services.AddSingleton<ICloudLinkConnectionFactory, CloudLinkConnectionFactory>();
        return services;
    }

    /// <summary>
    /// Initializes Cloud Link integration services.
    /// </summary>
    /// <param name="services">The service provider.</param>
    /// <returns>The service provider with Cloud Link integration services initialized.</returns>
    public static IServiceProvider InitCloudLinkIntegration(this IServiceProvider services)
    {
        // Must run after the provider is built; GetService returns null when
        // AddCloudLinkIntegration was not called, which makes this call throw.
        services.GetService<ICloudLinkConnectionFactory>().Initialize();
        return services;
    }
}
