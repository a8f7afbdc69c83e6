/*
 * Registers the EST client factory and the distinguished name parser as singletons, so every
 * resolution from one provider shares one instance; a null collection throws before anything is
 * added.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Cryptography.DistinguishedName;
using Dratavo.Cryptography.Est;

namespace Dratavo.Cryptography;

public static class DependencyInjection
{
    public static void ConfigureDratavoCryptographyServices(this IServiceCollection services)
    {
        if (services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        services.AddSingleton<IEstClientFactory, EstClientFactory>();

        services.AddSingleton<IDistinguishedNameParser, DistinguishedNameParser>();
     }
}
