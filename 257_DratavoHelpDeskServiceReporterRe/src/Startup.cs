using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Threading;
using log4net;
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Framework.AccessControl.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Service.Contracts;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Framework.AccessControl.Database.Interface;
using Dratavo.HelpDesk.Framework.AccessControl.Data.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.Client.MobiControl;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Reporter.RestApi
{
    /// <summary>
    /// Assist Service Startup implementation for the Service Reporter
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        private const string SectionName = "reporter";

        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// Gets the name of the configuration file section.
        /// </summary>
        /// <value>
        /// The name of the configuration file section.
        /// </value>
        public override string ConfigSectionName
        {
            get { return SectionName; }
        }

        /// <summary>
        /// Gets the names of the connection strings.
        /// </summary>
        /// <value>
        /// The names of the connection strings.
        /// </value>
        public override IEnumerable<string> ConnectionStringNames
        {
            // Must match the name looked up in RegisterTypes.
            get { return new[] { "ReporterDatabaseConnection" }; }
        }

        /// <summary>
        /// Gets a value indicating whether to use a dependency resolver.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use dependency resolver]; otherwise, <c>false</c>.
        /// </value>
        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the REST API types.
        /// </summary>
        public override IEnumerable<Type> RestApiTypes
        {
            get
            {
                return new[]
                {
                    typeof(IMcPublicService)
                };
            }
        }

        /// <summary>
        /// Registers the types with the dependency injection container.
        /// </summary>
        /// <param name="container">The dependency injection container.</param>
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();

            // The base registrations come first so that IConfigurationManager can be resolved on
            // the next line.
            base.RegisterTypes(container);

            // The resolved connection string is the value passed to both data provider
            // constructors below, so they share one database.
            var connectionStringName = container.Resolve<IConfigurationManager>().GetConnectionString("ReporterDatabaseConnection");

            // The RSA key, the group id and the user id are injected as null, so settings are read
            // without a key, as global settings.
            container
                .RegisterType<ISettingsDataProvider, SettingsDataProvider>(
                    new InjectionConstructor(connectionStringName))
                .RegisterType<IConfigurationProvider,
                    DefaultConfigurationProvider>(new InjectionConstructor(
                        new ResolvedParameter<ISettingsDataProvider>(), new InjectionParameter<IRsaKey>(null),
                        new InjectionParameter<int?>(null),
                        new InjectionParameter<Guid?>(null)));

            container
                .RegisterType<ISecurityRulesDataProvider,
                    Framework.AccessControl.Data.Interface.SecurityRulesDataProvider>(
                        new InjectionConstructor(connectionStringName));

            // Built once here and registered as an instance, so every resolution shares this
            // provider and its data provider.
            var securityRuleProvider =
                new SecurityRulesProvider(container.Resolve<ISecurityRulesDataProvider>());

            // A factory rather than an instance, so each resolution reads the principal of the
            // thread doing the resolving.
            container.RegisterType<IPrincipal>(new InjectionFactory(c => Thread.CurrentPrincipal));
            // Access checks for ReporterGroupConfig go through the dummy resource provider.
            container
                .RegisterType<IAccessControlResourceProvider<ReporterGroupConfig>,
                    DummyAccessControlResourceProvider<ReporterGroupConfig>>();

            container.RegisterInstance<ISecurityRulesProvider>(securityRuleProvider);
            // Registered after its dependencies above; a different order would still work in
            // Unity, since types resolve at call time.
            container.RegisterType<ISecurityProvider<ReporterGroupConfig>, SecurityProvider<ReporterGroupConfig>>();

            // The reporters are the users of the user-info service, at its "restApis" entry (or the client's default).
            var restApis = container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            container.RegisterType<IUserInfoService>(new InjectionFactory(c => new UserInfoServiceClient(restApis?.GetConfig("userInfoRestApi"))));

            container
                .RegisterType<Controllers.ReporterController>()
                ;

            Log.TraceEnd();
        }
    }
}
