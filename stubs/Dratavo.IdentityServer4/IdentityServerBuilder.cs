// Stand-in for Dratavo.IdentityServer4 (IdentityServer4 4.x registration): AddIdentityServer and the
// builder calls the broker makes.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IdentityServer4.Configuration;
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Stores;
using Microsoft.IdentityModel.Tokens;

namespace Microsoft.Extensions.DependencyInjection
{
    public interface IIdentityServerBuilder
    {
        IServiceCollection Services { get; }
    }

    public static class IdentityServerServiceCollectionExtensions
    {
        public static IIdentityServerBuilder AddIdentityServer(this IServiceCollection services)
        {
            services.AddOptions<IdentityServerOptions>();
            return new IdentityServerBuilder(services);
        }

        public static IIdentityServerBuilder AddInMemoryApiResources(this IIdentityServerBuilder builder, IEnumerable<ApiResource> apiResources)
        {
            builder.Services.Configure<IdentityServerOptions>(o => o.ApiResources.AddRange(apiResources));
            return builder;
        }

        public static IIdentityServerBuilder AddInMemoryApiScopes(this IIdentityServerBuilder builder, IEnumerable<ApiScope> apiScopes)
        {
            builder.Services.Configure<IdentityServerOptions>(o => o.ApiScopes.AddRange(apiScopes));
            return builder;
        }

        /// <summary>
        /// Tokens are signed with the certificate's private key using the given algorithm (e.g. "RS256").
        /// </summary>
        public static IIdentityServerBuilder AddSigningCredential(this IIdentityServerBuilder builder, X509Certificate2 certificate, string signingAlgorithm)
        {
            var credentials = new SigningCredentials(new X509SecurityKey(certificate), signingAlgorithm);
            builder.Services.Configure<IdentityServerOptions>(o => o.SigningCredential = credentials);
            return builder;
        }

        /// <summary>
        /// A further key published for token validation (e.g. the previous signing key).
        /// </summary>
        public static IIdentityServerBuilder AddValidationKey(this IIdentityServerBuilder builder, X509Certificate2 certificate, string signingAlgorithm)
        {
            // The signingAlgorithm argument is ignored here. IdentityServer4 stores it with the
            // key.
            var key = new X509SecurityKey(certificate);
            builder.Services.Configure<IdentityServerOptions>(o => o.ValidationKeys.Add(key));
            return builder;
        }

        public static IIdentityServerBuilder AddClientStore<T>(this IIdentityServerBuilder builder) where T : class, IClientStore
        {
            builder.Services.AddTransient<IClientStore, T>();
            return builder;
        }

        private sealed class IdentityServerBuilder : IIdentityServerBuilder
        {
            public IdentityServerBuilder(IServiceCollection services)
            {
                Services = services;
            }

            public IServiceCollection Services { get; }
        }
    }
}
