using System;
using Dratavo.Cryptography.DistinguishedName;
using Dratavo.Cryptography.Est;
using Dratavo.Cryptography.Implementation.DistinguishedName;
using Dratavo.Cryptography.Implementation.Est;
using Dratavo.DependencyInjection.Abstractions;
// The base library has classes of the same names; this part registers its own.
using DistinguishedNameParser = Dratavo.Cryptography.Implementation.DistinguishedName.DistinguishedNameParser;
using EstClientFactory = Dratavo.Cryptography.Implementation.Est.EstClientFactory;

namespace Dratavo.Cryptography.Implementation
{
    /// <summary>
    /// Defines dependency injection extensions.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Configures the services required by Cryptography.
        /// </summary>
        /// <param name="services">The container in which the services are to be registered.</param>
        public static void ConfigureServices(this IContainerWrapper services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // The client takes a service URI and alias in its constructor, so this registration
            // depends on the container being able to supply both; callers needing a specific
            // server should go through the factory instead.
            services.AddSingleton<IEstClient, EstClient>();
            services.AddSingleton<IEstClientFactory, EstClientFactory>();
            services.AddSingleton<IDistinguishedNameParser, DistinguishedNameParser>();
        }
    }
}
