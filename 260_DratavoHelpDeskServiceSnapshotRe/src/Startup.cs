/*
 * Sets up the snapshot service by registering its data, configuration, identity and MobiControl
 * client factories in the Unity container, then scheduling expired-snapshot cleanup after startup.
 * The per-connection MobiControl clients depend on a connection list fetched from the account
 * service. That fetch uses a help desk token made from the current thread's identity, so resolving
 * those clients also triggers the remote call. Cleanup is wired through SchedulerRegistry, which
 * PostStartup resolves from the container once registration is done.
 */
namespace Dratavo.HelpDesk.Service.Snapshot.RestApi
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading;

    using log4net;

    using Unity;
    using Unity.Injection;

    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.MobiControl;
    using Dratavo.HelpDesk.Framework.Configuration;
    using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
    using Dratavo.HelpDesk.Framework.Configuration.Providers;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Core.Configuration;
    using Dratavo.HelpDesk.Framework.Security;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Framework.Security.Extensions;
    using Dratavo.HelpDesk.Framework.Security.Models;
    using Dratavo.HelpDesk.Framework.SelfHost;
    using Dratavo.HelpDesk.Service.Contracts.Account;
    using Dratavo.HelpDesk.Service.Contracts.Snapshot;
    using Dratavo.HelpDesk.Service.Snapshot.Database.Interface;
    using Dratavo.HelpDesk.Service.Snapshot.RestApi.Controllers;
    using Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers;

    using FluentScheduler;
    using UnhandledExceptionEventArgs = FluentScheduler.UnhandledExceptionEventArgs;

    [ExcludeFromCodeCoverage]
    public class SchedulerRegistry : Registry
    {
        /// <summary>
        /// Runs snapshot cleanup once as soon as the scheduler is initialised, then repeats every
        /// CleanupIntervalHours hours; both arguments must be present because the schedule reads
        /// them here at construction.
        /// </summary>
        public SchedulerRegistry(ISnapshotProvider snapshotProvider, SnapshotConfig config)
        {
            if (snapshotProvider == null)
            {
                throw new ArgumentNullException("snapshotProvider");
            }

            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            this.Schedule(() => snapshotProvider.DeleteExpiredSnapshots())
                .ToRunNow()
                .AndEvery(config.CleanupIntervalHours)
                .Hours();
        }
    }

    public class Startup : ServiceStartup
    {
        /// <summary>
        /// Name of the Service in Machine.Config (to associate with a section)
        /// </summary>
        public const string ServiceName = "snapshot";

        /// <summary>
        /// TRACE Logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// Gets Service's section in Machine.Config
        /// </summary>
        public override string ConfigSectionName
        {
            get
            {
                // Ties this service to the "snapshot" configuration section.
                return ServiceName;
            }
        }

        public override IEnumerable<Type> RestApiTypes
        {
            get
            {
                return new List<Type>
                           {
                               typeof(IMcPublicService)
                           };
            }
        }

        /// <summary>
        /// Will request to use the Unity based dependency resolver
        /// </summary>
        public override bool UseDependencyResolver
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds any non-controller types to the container.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By Design")]
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "By Design")]
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "By Design")]
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();
            // IConfigurationManager is not registered in this method, so it is expected from the
            // base registrations that run first.
            base.RegisterTypes(container);

            var configManager = container.Resolve<IConfigurationManager>();

            // This one connection string feeds the snapshot, section and settings data providers.
            var connectionString = configManager.GetConnectionString("SnapshotDatabaseConnection");

            //// Register Data Providers

            container.RegisterType<ISnapshotDataProvider, SnapshotDataProvider>(
                new InjectionConstructor(connectionString));

            container.RegisterType<ISnapshotSectionDataProvider, SnapshotSectionDataProvider>(
                new InjectionConstructor(connectionString));

            // Configuration values are read through the settings data in the same database;
            // SnapshotConfig below is built from this provider.
            container.RegisterType<IConfigurationProvider>(
                    new InjectionFactory(c => new DefaultConfigurationProvider(new SettingsDataProvider(connectionString))));

            // Read at each resolution from the calling thread's principal, so it reflects whoever
            // is being served at that moment; the direct cast throws if that identity is not a
            // ClaimsIdentity.
            container.RegisterType<ClaimsIdentity>(
                new InjectionFactory(c => (ClaimsIdentity)Thread.CurrentPrincipal.Identity));

            // Registered without a lifetime manager, so Unity's default transient behaviour reruns
            // this factory, and its remote call, on every resolution.
            container.RegisterType<IDictionary<int, McConnectionModel>>(
                new InjectionFactory(c =>
                    {
                        //// if external MC Connections feature flag is enabled, get the list of external connections and create rest api config for each one.

                        var mcConnections = new List<McConnectionModel>();
                        // With the toggle off, the factory returns an empty dictionary and makes
                        // no remote call.
                        if (FeatureToggles.IsEnabled("MobiControlConnections"))
                        {
                            var tokenGenerator = c.Resolve<ITokenGenerator>();
                            var principal = c.Resolve<ClaimsIdentity>();
                            // The help desk token minted from the current identity authorises the
                            // connection lookup on the account service.
                            var helpDeskToken = tokenGenerator.GenerateHelpDeskToken(principal);
                            // The resolved account service must also implement
                            // IMcConnectionsService and IBasicConnection, otherwise these casts
                            // throw.
                            var connectionsService = (IMcConnectionsService)c.Resolve<IAccountService>();
                            ((IBasicConnection)connectionsService).Connection.ApplyToken(helpDeskToken);
                            try
                            {
                                // Result blocks until the lookup finishes; any failure is logged
                                // and leaves the list empty, since the assignment never happens.
                                mcConnections = connectionsService.GetMcConnections(null).Result.ToList();
                            }
                            catch (Exception exception)
                            {
                                Log.Error("Failed to obtain the external MC Connection.", exception);
                            }
                        }

                        // Keyed by connection id; two connections with the same Id would make
                        // ToDictionary throw, outside the try above.
                        return mcConnections.ToDictionary(mc => mc.Id, mc => mc);
                    }));

            // The base startup builds no client from RestApiTypes: the MobiControl client comes from its "restApis"
            // entry, or the client's defaults.
            var restApis = configManager.GetSection<RestApiConfigCollection>("restApis");
            container.RegisterType<IMcPublicService>(new InjectionFactory(c => new McPublicServiceClient(restApis?.GetConfig("mobiControlRestApi"))));

            container.RegisterType<ISnapshotSchemaProvider, SnapshotSchemaProvider>();

            container.RegisterType<ISnapshotTransformationProvider, SnapshotTransformationProvider>();

            container.RegisterType<ISnapshotProvider, SnapshotProvider>();

            // Its constructor takes the primary client, the per-connection client dictionary and
            // ClaimsIdentity, all supplied by factories registered in this method.
            container.RegisterType<ISnapshotAcquisitionProvider, SnapshotAcquisitionProvider>();

            // Read from the configuration provider on each resolution, so SchedulerRegistry gets
            // the cleanup interval stored in the database.
            container.RegisterType<SnapshotConfig>(
                new InjectionFactory(c => c.Resolve<IConfigurationProvider>()
                    .ReadConfiguration<SnapshotConfig>()));

            // Builds one MobiControl client per external connection, keyed by the same Id as the
            // connection dictionary, which is what SnapshotAcquisitionProvider matches against a
            // device's McConnectionId.
            container.RegisterType<IDictionary<int, IMcPublicService>>(
                new InjectionFactory(c =>
                {
                    IDictionary<int, IMcPublicService> mcPublicClients = new Dictionary<int, IMcPublicService>();

                    if (FeatureToggles.IsEnabled("MobiControlConnections"))
                    {
                        // Connections whose AccessUrl is not a well-formed absolute URI are
                        // dropped silently rather than failing the whole dictionary.
                        mcPublicClients = c.Resolve<IDictionary<int, McConnectionModel>>().Values
                            .Where(connection => Uri.IsWellFormedUriString(connection.AccessUrl, UriKind.Absolute))
                            .Select(connection =>
                            {
                                // The port comes from the parsed URI, which gives the scheme
                                // default when none is written, for example 443 for an https URL
                                // with no port.
                                var accessUri = new Uri(connection.AccessUrl);
                                var mcPublicService = new McPublicServiceClient(
                                                      new RestApiConfigSection
                                                          {
                                                              Name = connection.ConnectionName,
                                                              BaseUri = connection.AccessUrl,
                                                              PortNumber = accessUri.Port,
                                                              IsUntrustedCertificate = false
                                                          });
                                return new KeyValuePair<int, IMcPublicService>(connection.Id, mcPublicService);
                            }).ToDictionary(mc => mc.Key, mc => mc.Value);
                    }

                    return mcPublicClients;
                }));

            // Register Controllers
            container.RegisterType<SnapshotController>();

            // Registered so PostStartup can resolve it with its snapshot provider and config
            // injected.
            container.RegisterType<SchedulerRegistry>();
            Log.TraceEnd();
        }

        /// <summary>
        /// Called upon Startup.
        /// Override this to configure service-specific
        /// startup & initialization. This will be invoked
        /// after all infrastructure components have been
        /// configured.
        /// </summary>
        public override void PostStartup()
        {
            // The handler is attached before Initialize so that a failure in the run started
            // immediately by ToRunNow is also logged.
            JobManager.JobException += this.JobManager_JobException;
            JobManager.Initialize(this.Container.Resolve<SchedulerRegistry>());
        }

        private void JobManager_JobException(JobExceptionInfo sender, UnhandledExceptionEventArgs e)
        {
            // Only logs the exception; nothing here rethrows it or changes the schedule.
            Log.ErrorFormat("Exception from scheduled job. {0}", e.ExceptionObject);
        }
    }
}
