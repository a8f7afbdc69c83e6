/*
 * Configures the self-hosted "search" REST service on top of ServiceStartup, adding a CSV ticket
 * formatter, optional post-authentication middleware and Unity registrations. Unity resolves the
 * ticket, tag, statistics, reporter, user-info and device contracts to REST clients built from the
 * shared "restApis" section. The "TicketSearchFilterPassthrough" toggle switches search
 * passthrough between two paths: when off, the TicketSearchPassthrough middleware runs; when on, a
 * named PassThroughFilter is registered instead. For a given toggle state, only one of the two is
 * installed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Formatting;
using System.Security.Claims;
using System.Threading;
using System.Web.Http;
using Unity;
using Unity.Injection;
using log4net;
using Owin;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost.Filters;
using Dratavo.HelpDesk.Framework.SelfHost.Middleware;
using Dratavo.HelpDesk.Framework.SelfHost.Unity;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.UsageStatistics;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.Reporter;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.TicketStatistics;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.Search.RestApi.Formatters;
using Dratavo.HelpDesk.Service.Search.RestApi.Middleware;
using Dratavo.HelpDesk.Service.Search.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Search.RestApi
{
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// Doubles as the key for this service's entry in the "services" configuration collection,
        /// through ConfigSectionName.
        /// </summary>
        public const string ServiceName = "search";
        public override string ConfigSectionName => ServiceName;

        public override IEnumerable<Type> RestApiTypes => new[]
        {
            typeof(ITicketService),
            typeof(IReporterService),
            typeof(IDeviceService)
        };

        public override bool UseDependencyResolver => true;

        protected override void ConfigureFormatters(HttpConfiguration config)
        {
            // The argument is checked before the base call runs.
            if (config == null) throw new ArgumentNullException("config");

            base.ConfigureFormatters(config);

            // Added after the base formatters, so it extends the list the base sets up.
            config.Formatters.Add(new TicketCsvFormatter());
        }
        
        protected override void ConfigurePostAuthenticationMiddleware(IAppBuilder appBuilder)
        {
            if (FeatureToggles.IsEnabled("UsageStatistics"))
            {
                // Reads the client id from the "oAuthConfig" section's MobiControlClient each time
                // this runs.
                var usageStatisticsLogger = new UsageStatisticsLogger(((OAuthConfigSection)ConfigurationManager.GetSection("oAuthConfig")).MobiControlClient.ClientId);
                
                appBuilder.Use<GenericTrackingMiddleware>(usageStatisticsLogger);
            }

            // The negated check is deliberate: RegisterTypes installs the filter alternative under
            // the same toggle when it is enabled.
            if (!FeatureToggles.IsEnabled("TicketSearchFilterPassthrough"))
            {
                Log.Debug("Configuring ticket search passthrough middleware.");
                appBuilder.Use<TicketSearchPassthrough>();
            }
        }

        protected override void RegisterTypes(IUnityContainer container)
        {
            // Base registrations go first, so the registrations below can override or add to them.
            base.RegisterTypes(container);

            // The factory runs on each resolve and reads the current thread's principal at that
            // moment. A non-ClaimsIdentity identity makes the cast throw InvalidCastException.
            container.RegisterType<ClaimsIdentity>(new InjectionFactory(c => 
                                (ClaimsIdentity)Thread.CurrentPrincipal.Identity));
            
            container.RegisterType<ServiceConfigSection>(new InjectionFactory(c => 
                                c.Resolve<IConfigurationManager>().GetSection<ServiceConfigCollection>("services")
                                                                .GetConfig(ConfigSectionName)));

            // The services the search reaches, at their "restApis" entries (or the clients' defaults).
            var restApis = container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            // restApis is resolved once, at registration time, and captured by every factory. When
            // the section is absent, ?. hands null to the client constructor. The tickets, tags
            // and statistics clients all share the "ticketsRestApi" entry.
            container.RegisterType<ITicketService>(new InjectionFactory(c => new TicketServiceClient(restApis?.GetConfig("ticketsRestApi"))));
            container.RegisterType<ITicketTagsService>(new InjectionFactory(c => new TicketTagsServiceClient(restApis?.GetConfig("ticketsRestApi"))));
            container.RegisterType<ITicketStatisticsService>(new InjectionFactory(c => new TicketStatisticsServiceClient(restApis?.GetConfig("ticketsRestApi"))));
            container.RegisterType<IReporterService>(new InjectionFactory(c => new ReporterServiceClient(restApis?.GetConfig("reporterRestApi"))));
            container.RegisterType<IUserInfoService>(new InjectionFactory(c => new UserInfoServiceClient(restApis?.GetConfig("userInfoRestApi"))));
            container.RegisterType<IDeviceService>(new InjectionFactory(c => new DeviceServiceClient(restApis?.GetConfig("deviceRestApi"))));

            container.RegisterType<ISearchProvider, DefaultSearchProvider>();
            container.RegisterType<ISearchStatisticsProvider, SearchStatisticsProvider>();

            if (FeatureToggles.IsEnabled("TicketSearchFilterPassthrough"))
            {
                Log.Debug("Configuring ticket search passthrough filter.");
                // The name lets this filter register alongside other IInjectableActionFilter
                // registrations without replacing them.
                container.RegisterType<IInjectableActionFilter, PassThroughFilter>("SearchPassThroughFilter");
            }
            
            // Every resolve of SearchConfig returns this one instance, with TicketSearchMax fixed
            // at 100.
            container.RegisterInstance(typeof (SearchConfig), new SearchConfig() { TicketSearchMax = 100 });
        }

        protected override void ConfigureMiddleware(IAppBuilder appBuilder)
        {
            // Brackets the base middleware setup with trace begin and end entries.
            Log.TraceBegin();
            base.ConfigureMiddleware(appBuilder);
            Log.TraceEnd();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));
    }
}
