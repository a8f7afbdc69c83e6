/*
 * Registers the implementations with the container. The key store chain, key service, encryption
 * service and settings provider are transient; the password generator is a singleton.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using Dratavo.DependencyInjection.Abstractions;
using Dratavo.SensitiveDataProtection.Implementation.Providers;
using Dratavo.SensitiveDataProtection.Implementation.Providers.Ado;

public static class DependencyInjection
{
    public static void RegisterServices(IContainerWrapper serviceCollection)
    {
        serviceCollection.AddTransient<IDataKeyProvider, DataKeyProvider>();
        serviceCollection.AddTransient<DataKeyDataProvider, DataKeyDataProvider>();
        // Each resolution gets a new engine, but its key cache is static and so is shared across
        // all of them.
        serviceCollection.AddTransient<IDataKeyService, DataKeyServiceEngine>();
        serviceCollection.AddTransient<ISensitiveDataEncryptionService, SensitiveDataEncryptionServiceEngine>();
        serviceCollection.AddSingleton<IRandomPasswordGeneratorService, RandomPasswordGeneratorService>();

        serviceCollection.AddTransient<ISensitiveDataProtectionSettingsProvider, SensitiveDataProtectionSettingsProvider>();
    }
}
