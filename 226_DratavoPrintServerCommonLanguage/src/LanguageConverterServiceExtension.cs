using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.PrintServer.Common.LanguageConverter;

/// <summary>
/// Extension class for <see cref="ILanguageConverterService" />.
/// </summary>
public static class LanguageConverterServiceExtension
{
    /// <summary>
    /// Configures language converters.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="config">The language converter configuration.</param>
    public static void ConfigureLanguageConverters(this IServiceCollection serviceCollection, LanguageConverterConfig config)
    {
        // The instance is built here, so InitAsync must still be called on the resolved singleton
        // before any converter can be found.
        var mgr = new LanguageConverterService(config);
        // Registered as an instance, so the container owns its disposal at shutdown.
        serviceCollection.AddSingleton<ILanguageConverterService>(mgr);
    }
}
