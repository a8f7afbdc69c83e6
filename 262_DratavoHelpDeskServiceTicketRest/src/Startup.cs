/*
 * Sets up the ticket REST service in two steps. RegisterTypes wires the Unity container: one
 * shared RestMessenger, database wrappers and providers bound to a single connection string,
 * configuration and access-rule providers, an activity service client and a ticket provider built
 * for the current principal. ConfigurePostAuthenticationMiddleware then adds
 * TicketActivitiesAdapter to the OWIN pipeline after authentication. Instead of finished objects,
 * the adapter gets factories, so the container is consulted and configuration is read again each
 * time one is called. CreateTicketProvider is the one place a DefaultTicketProvider is assembled,
 * for both the container registration and the middleware.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Unity;
using Unity.Injection;
using Owin;
using Dratavo.HelpDesk.Framework.AccessControl.Data.Interface;
using Dratavo.HelpDesk.Framework.AccessControl.Database.Interface;
using Dratavo.HelpDesk.Framework.AccessControl.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Group;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Middleware;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi
{
    /// <summary>
    /// Server for the Ticket Rest API: tickets, tags, watchers and statistics, and the tickets' activity streams
    /// answered by the activity service behind the licence check of <see cref="TicketActivitiesAdapter"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// Also used as the configuration section name below.
        /// </summary>
        public const string ServiceName = "ticket";

        /// <summary>
        /// Listed in ConnectionStringNames and read in RegisterTypes; every database wrapper and
        /// data provider below receives this one string.
        /// </summary>
        private const string ConnectionStringName = "TicketDatabaseConnection";

        public override string ConfigSectionName => ServiceName;

        public override IEnumerable<string> ConnectionStringNames => new[] { ConnectionStringName };

        public override bool UseDependencyResolver => true;

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);

            // One messenger instance is resolved and registered under both interfaces, so code
            // asking for IMessenger or IRestMessenger gets the same object.
            var messenger = container.Resolve<RestMessenger>();
            container.RegisterInstance<IMessenger>(messenger);
            container.RegisterInstance<IRestMessenger>(messenger);

            // Without a lifetime manager these registrations are transient in Unity: each resolve
            // builds a new wrapper, always given this same connection string.
            var connectionString = container.Resolve<IConfigurationManager>().GetConnectionString(ConnectionStringName);
            container.RegisterType<IIncidentTicketDataWrapper, DefaultIncidentTicketDataWrapper>(new InjectionConstructor(connectionString));
            container.RegisterType<IIncidentTicketIdWrapper, DefaultIncidentTicketIdWrapper>(new InjectionConstructor(connectionString));
            container.RegisterType<ITicketDeviceDataWrapper, DefaultTicketDeviceDataWrapper>(new InjectionConstructor(connectionString));
            container.RegisterType<ITicketAssociationDataProvider, TicketAssociationDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<ITagDataProvider, TagDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<ITagGroupDataProvider, TagGroupDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<ITicketTagDataProvider, TicketTagDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>(new InjectionConstructor(connectionString));
            // The container is built from the resolved settings provider, with null for its second
            // constructor argument.
            container.RegisterType<IConfigurationProviderContainer, ConfigurationProviderContainer>(new InjectionConstructor(new ResolvedParameter<ISettingsDataProvider>(), null));
            // This is a factory registration, so each resolve of IConfigurationProvider asks the
            // container for a provider again rather than caching one.
            container.RegisterType<IConfigurationProvider>(new InjectionFactory(c => c.Resolve<IConfigurationProviderContainer>().GetConfigurationProvider(null)));

            // The access rules of tickets, tags and the ticket settings, as the reporter module registers them; the rules
            // do not depend on the resource, so none is looked up.
            container.RegisterType<ISecurityRulesDataProvider, SecurityRulesDataProvider>(new InjectionConstructor(connectionString));
            // Registered as an instance, so the rules provider is built once, here, from a data
            // provider resolved at registration time, and then shared.
            container.RegisterInstance<ISecurityRulesProvider>(new SecurityRulesProvider(container.Resolve<ISecurityRulesDataProvider>()));
            // Open generic mappings: any ISecurityProvider<T>, such as the
            // ISecurityProvider<TicketModel> that CreateTicketProvider resolves, is served by
            // these types.
            container.RegisterType(typeof(IAccessControlResourceProvider<>), typeof(DummyAccessControlResourceProvider<>));
            container.RegisterType(typeof(ISecurityProvider<>), typeof(SecurityProvider<>));

            // The principal is taken from the resolving thread at the moment of resolution; the
            // "as" cast yields null when that principal is not a ClaimsPrincipal.
            container.RegisterType<ClaimsPrincipal>(new InjectionFactory(c => Thread.CurrentPrincipal as ClaimsPrincipal));
            // Every resolve yields an empty group sequence, so the ticket provider is always built
            // with no groups.
            container.RegisterType<IEnumerable<GroupModel>>(new InjectionFactory(c => Enumerable.Empty<GroupModel>()));
            var restApis = container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            // When the "restApis" section is missing, restApis is null and the client is
            // constructed with a null config; a new client is made on each resolve.
            container.RegisterType<IActivityService>(new InjectionFactory(c => new ActivityServiceClient(restApis?.GetConfig("activityRestApi"))));

            // The container path uses the thread's principal, while the middleware below passes
            // its own principal into CreateTicketProvider directly.
            container.RegisterType<ITicketProvider>(new InjectionFactory(c => CreateTicketProvider(c, c.Resolve<ClaimsPrincipal>())));
            container.RegisterType<ITagProvider, TagProvider>();
            container.RegisterType<ITagGroupProvider, TagGroupProvider>();
            container.RegisterType<IBasicPrivacyProvider, TicketPrivacyProvider>();
        }

        protected override void ConfigurePostAuthenticationMiddleware(IAppBuilder appBuilder)
        {
            // The base middleware is registered first, so the adapter sits after it in the OWIN
            // pipeline.
            base.ConfigurePostAuthenticationMiddleware(appBuilder);

            var restApis = Container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            var oauthSection = Container.Resolve<OAuthConfigSection>();
            // Each factory runs when the adapter invokes it, not now. The connection factory
            // builds a fresh activity client and keeps only its Connection. The licence factory
            // re-reads the configuration on every call. The OAuth client and the temporary-token
            // lifetime in seconds are read once from the OAuth section.
            appBuilder.Use<TicketActivitiesAdapter>(
                Config,
                (Func<IRestApiConnection>)(() => new ActivityServiceClient(restApis?.GetConfig("activityRestApi")).Connection),
                (Func<IActivityService>)(() => Container.Resolve<IActivityService>()),
                (Func<ClaimsPrincipal, ITicketProvider>)(principal => CreateTicketProvider(Container, principal)),
                // The licence as the services' licence check reads it: the stored details against the licence dates.
                (Func<LicenseDetails>)(() => new LicenseDetails { Status = LicenseInfo.Create(Container.Resolve<IConfigurationProvider>()).LicenseStatus }),
                oauthSection.ValraNixClient,
                oauthSection.ValraNixProvider.TemporaryTokenExpireTimeInSeconds);
        }

        /// <summary>
        /// Resolves every dependency from the given container. TicketConfig and the default
        /// ticket-creation group id are read when the provider is created, so a provider keeps the
        /// settings in force at that moment.
        /// </summary>
        private static ITicketProvider CreateTicketProvider(IUnityContainer container, ClaimsPrincipal principal)
        {
            var configurationProvider = container.Resolve<IConfigurationProvider>();
            return new DefaultTicketProvider(
                container.Resolve<IIncidentTicketDataWrapper>(),
                container.Resolve<IIncidentTicketIdWrapper>(),
                container.Resolve<ITicketDeviceDataWrapper>(),
                container.Resolve<ITicketAssociationDataProvider>(),
                container.Resolve<ITagDataProvider>(),
                container.Resolve<ITicketTagDataProvider>(),
                container.Resolve<IConfigurationProviderContainer>(),
                container.Resolve<IEnumerable<GroupModel>>(),
                principal,
                container.Resolve<IMessenger>(),
                container.Resolve<IActivityService>(),
                container.Resolve<ITokenGenerator>(),
                container.Resolve<Framework.AccessControl.Providers.ISecurityProvider<TicketModel>>(),
                configurationProvider.ReadConfiguration<TicketConfig>(),
                0,
                configurationProvider.ReadConfiguration<DefaultTicketCreationGroupConfig>().DefaultTicketCreationGroupId);
        }
    }
}
