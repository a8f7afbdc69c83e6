/*
 * Registers an IdentityServer token issuer as a pluggable service, configured from the
 * authorization service, database and test configuration sections. One API scope and one API
 * resource are both named after the configured audience, and tokens are signed with a certificate
 * built through the configuration extensions. When the test section is enabled, clients come from
 * a test store. Otherwise they come from ClientsStore, which uses a ClientSupplier singleton that
 * reads the database through an in-memory cache. The application side only adds IdentityServer to
 * the request pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Logging;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.IdentityServer4.Models;
using Dratavo.TelnoNex.Persistence;
using Dratavo.NetCore.Web;
using Dratavo.NetStandard.Abstractions.Entities;
using System.Collections.Generic;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    internal static class AuthorizationServiceStartup
    {
        public static IPluggableService Create()
        {
            return new PluggableServiceBuilder()
                .WithServices((context, services) =>
                {
                    // Keeps token and claim details out of identity model logs and exception
                    // messages.
                    IdentityModelEventSource.ShowPII = false;

                    var configuration = context.Configuration.GetSection("AuthorizationServiceConfiguration").Get<AuthorizationServiceConfiguration>();
                    var databaseConfiguration = context.Configuration.GetSection("DatabaseConfiguration").Get<DatabaseConfiguration>();
                    var testConfiguration = context.Configuration.GetSection("TestAuthorizationServiceConfiguration").Get<TestAuthorizationServiceConfiguration>();
                    var idBuilder = services.AddIdentityServer();
                    // A temporary provider is built so the certificate and decryption helpers are
                    // available while registration is still in progress.
                    var configExtension = services.BuildServiceProvider().GetService<Abstractions.ConfigurationExtensions>();

                    var apiScopes = new List<ApiScope>()
                    {
                        new(configuration.Audience)
                    };

                    // Lists the name claim type as a user claim of this resource, so that claim
                    // can be carried in access tokens for the audience.
                    var apiResources = new List<ApiResource>()
                    {
                        new(configuration.Audience, new List<string> { "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name" })
                    };

                    // Issued tokens are signed with RS256 using the certificate built from
                    // TokenSigningCertificate.
                    idBuilder.AddInMemoryApiResources(apiResources)
                        .AddSigningCredential(configExtension!.ToX509Certificate(configuration.TokenSigningCertificate)!, "RS256")
                        .AddInMemoryApiScopes(apiScopes)
                        .AddInMemoryApiResources(apiResources);

                    // A missing test section binds to null, so both a null section and Enabled set
                    // to false fall back to the database-backed ClientsStore. The test
                    // configuration is registered so it can be resolved from the container.
                    if (testConfiguration != null && testConfiguration.Enabled)
                    {
                        services.AddSingleton(testConfiguration);
                        idBuilder.AddClientStore<TestClientStore>();
                    }
                    else
                    {
                        idBuilder.AddClientStore<ClientsStore>();
                    }

                    // An optional second certificate is added as a validation key, which is
                    // published alongside the signing key.
                    if (configuration.TokenSignatureValidationCertificate != null)
                    {
                        idBuilder.AddValidationKey(configExtension!.ToX509Certificate(
                            configuration.TokenSignatureValidationCertificate!)!, "RS256");
                    }

                    services
                        .AddSingleton(configuration)
                        .AddSingleton<IEntityStore>(sp =>
                        {
                            // The connection string is decrypted before use. As a singleton
                            // factory, this runs once, on the first resolution of IEntityStore.
                            var databasePersistence = MobiControlPersistence.CreateDatabasePersistence(configExtension!.DecryptText(databaseConfiguration.ConnectionString)!);
                            return databasePersistence.Store;
                        })
                        .AddSingleton<IMemoryCache>(sp => new MemoryCache(new MemoryCacheOptions()))
                        .AddSingleton(sp =>
                        {
                            // Builds the supplier chain: the database lookup at the bottom, the
                            // cache decorator over it, and a ClientSupplier delegate over the
                            // decorator. ClientsStore receives that outer delegate.
                            var clientSupplierByDbSource = new DatabaseClientSupplier(
                            entityStore: sp.GetRequiredService<IEntityStore>(),
                            configuration: configuration);

                            var cachedClientSupplier = new CachedClientSupplierDecorator(
                            cache: sp.GetRequiredService<IMemoryCache>(),
                            new ClientSupplier(clientSupplierByDbSource.FindClientById),
                            configuration: configuration);

                            return new ClientSupplier(cachedClientSupplier.FindClientById);
                        })
                        .PostConfigure<Dratavo.IdentityServer4.Configuration.IdentityServerOptions>(option =>
                        {
                            // Sets the typ header of issued access tokens to JWT.
                            option.AccessTokenJwtType = "JWT";
                        });
                })
                .WithApplication((context, app) => app.UseIdentityServer())
                .Build();
        }
    }
}
