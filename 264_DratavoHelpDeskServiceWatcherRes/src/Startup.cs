/*
 * Configures the self-hosted watcher service: it names its configuration section and connection
 * string, turns on the dependency resolver, and in RegisterTypes wires the Unity container.
 * Through that wiring WatcherController receives a DefaultWatcherProvider, which in turn receives
 * a WatcherDataProvider built with the watcher database connection string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Service.Watcher.Database.Interface;
using Dratavo.HelpDesk.Service.Watcher.RestApi.Controllers;
using Dratavo.HelpDesk.Service.Watcher.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Watcher.RestApi
{
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// service name
        /// </summary>
        public const string ServiceName = "watcher";

        /// <summary>
        /// implements base abstract
        /// </summary>
        public override string ConfigSectionName
        {
            get { return ServiceName; }
        }

        /// <summary>
        /// connection strings
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames
        {
            get { return new[] { "WatcherDatabaseConnection" }; }
        }

        /// <summary>
        /// use the dependency resolver
        /// </summary>
        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        /// <summary>
        /// register types with Unity container
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This rule does not apply to Dependency Injection Bootstrapping (by definition they will couple classes)")]
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();
            // Base registrations run first, before anything is resolved from the container below.
            base.RegisterTypes(container);

            var restMessenger = container.Resolve<RestMessenger>(); // Note, We only have a single RestMessenger
            // The same resolved instance is registered under both interfaces, so IMessenger and
            // IRestMessenger resolve to one shared object rather than separate ones.
            container.RegisterInstance<IMessenger>(restMessenger);
            container.RegisterInstance<IRestMessenger>(restMessenger);

            // The name matches the entry in ConnectionStringNames; the string is read once here
            // and fixed into the registration.
            var connectionString = container.Resolve<IConfigurationManager>().GetConnectionString("WatcherDatabaseConnection");
            // InjectionConstructor supplies the connection string as the constructor argument;
            // with no lifetime manager, Unity creates a new data provider on each resolve.
            container.RegisterType<IWatcherDataProvider, WatcherDataProvider>(new InjectionConstructor(connectionString));
            container.RegisterType<IWatcherProvider, DefaultWatcherProvider>();
            container.RegisterType<WatcherController>();
            container.RegisterType<IBasicPrivacyProvider, WatcherPrivacyProvider>();

            Log.TraceEnd();
        }
        /// <summary>
        /// the service has no public api
        /// </summary>
        public override bool HasPublicApi
        {
            get { return false; }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));
    }
}
