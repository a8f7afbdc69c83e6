/*
 * Runs the account service: registers its database, configuration and API-client providers and a
 * CustomOAuthProvider in the service's child container, then adds an OAuth authorization server
 * after the base bearer authentication. The base StartService calls RegisterTypes first, then
 * LoadAudiences, which finds the IReadOnlyApiClientProvider registered here and adds the stored
 * API clients as accepted audiences, and only then builds the pipeline through
 * ConfigureMiddleware.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Unity;
using Unity.Injection;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Owin;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Security.Formats;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Providers;
using Dratavo.HelpDesk.Framework.UsageStatistics;
using Dratavo.HelpDesk.Service.Account.Database.Interface;
using Dratavo.HelpDesk.Service.Account.RestApi.Providers;
using Dratavo.HelpDesk.Service.Client;

namespace Dratavo.HelpDesk.Service.Account.RestApi
{
    /// <summary>
    /// Server for the Account Rest API: the OAuth token endpoint, which checks logins against the MC server of the
    /// "mobiControlRestApi" entry of "restApis" through <see cref="CustomOAuthProvider"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// Names both the module and its entry in the "services" section.
        /// </summary>
        public const string ServiceName = "account";

        private const string ConnectionStringName = "AccountDatabaseConnection";

        public override string ConfigSectionName => ServiceName;

        /// <summary>
        /// StartService reads this connection string before creating the container, so a missing
        /// one stops the start before anything runs.
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames => new[] { ConnectionStringName };

        // The framework's message receiver takes the module's messenger from its container.
        public override bool UseDependencyResolver => true;

        protected override void RegisterTypes(IUnityContainer container)
        {
            // Must run first, because the OAuthConfigSection and ITokenGenerator resolved below
            // come from the base registrations.
            base.RegisterTypes(container);

            var configurationManager = container.Resolve<IConfigurationManager>();
            // One connection string feeds both the clients and the settings providers.
            var connectionString = configurationManager.GetConnectionString(ConnectionStringName);
            container.RegisterType<IClientsDataProvider, ClientsDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<IConfigurationProviderContainer, ConfigurationProviderContainer>(new InjectionConstructor(new ResolvedParameter<ISettingsDataProvider>(), null));
            // No lifetime manager is given, so Unity builds a new provider through the provider
            // container on each resolve.
            container.RegisterType<IConfigurationProvider>(new InjectionFactory(c => c.Resolve<IConfigurationProviderContainer>().GetConfigurationProvider(null)));
            container.RegisterType<IApiClientDataProvider, ApiClientDataProvider>(new InjectionConstructor(configurationManager.GetConnectionString("SystemDatabaseConnection")));
            // Registering this makes the base LoadAudiences accept tokens of the stored API
            // clients as well as the configured client.
            container.RegisterType<IReadOnlyApiClientProvider>(new InjectionFactory(c => new DefaultReadOnlyApiClientProvider(new RsaKey("Dratavo.ValraNix.System"), c.Resolve<IApiClientDataProvider>())));

            // When the section is absent, restApis is null and every GetConfig below yields null
            // configs for the provider and clients.
            var restApis = configurationManager.GetSection<RestApiConfigCollection>("restApis");
            // Resolved at registration time, so the oAuthConfig section is read here, once per
            // start.
            container.RegisterInstance<IUsageStatisticsLogger>(new UsageStatisticsLogger(container.Resolve<OAuthConfigSection>().MobiControlClient.ClientId));
            // The provider receives the container itself, so it can resolve further types per
            // request.
            container.RegisterType<CustomOAuthProvider>(new InjectionFactory(c => new CustomOAuthProvider(
                c.Resolve<OAuthConfigSection>(),
                restApis?.GetConfig("mobiControlRestApi"),
                c.Resolve<IUsageStatisticsLogger>(),
                new UserInfoServiceClient(restApis?.GetConfig("userInfoRestApi")),
                new GroupServiceClient(restApis?.GetConfig("groupRestApi")),
                c.Resolve<Framework.Security.Clients.ITokenGenerator>(),
                c,
                c.Resolve<IClientsDataProvider>(),
                c.Resolve<IReadOnlyApiClientProvider>())));
        }

        protected override void ConfigureMiddleware(IAppBuilder appBuilder)
        {
            // The base bearer authentication and post-authentication middleware come before the
            // authorization server in the pipeline.
            base.ConfigureMiddleware(appBuilder);

            // Container is already set here, because StartService creates it before WebApp.Start
            // runs this configuration; tokens issued at /token are formatted for the ValraNix
            // client audience alone.
            appBuilder.UseOAuthAuthorizationServer(new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = new PathString("/token"),
                AuthorizeEndpointPath = new PathString("/authorize"),
                Provider = Container.Resolve<CustomOAuthProvider>(),
                AuthorizationCodeProvider = new CustomAuthTokenProvider(),
                RefreshTokenProvider = new CustomRefreshTokenProvider(),
                AccessTokenFormat = new CustomJwtFormat(Container.Resolve<OAuthConfigSection>().ValraNixClient)
            });
        }
    }
}
