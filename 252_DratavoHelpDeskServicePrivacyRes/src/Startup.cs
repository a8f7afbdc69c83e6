/*
 * Bootstraps the self-hosted privacy service. It names its configuration section and turns on the
 * dependency resolver. It then fills the Unity container with the caller's identity, one shared
 * messenger, the ticket and user info clients built from configuration, the client factory, the
 * provider and the controller.
 */
#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using System.Threading;
using Unity;
using Unity.Injection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using Dratavo.HelpDesk.Service.Privacy.RestApi.Providers;
using log4net;
using IRestMessenger = Dratavo.HelpDesk.Framework.Messaging.IRestMessenger;
using IMessenger = Dratavo.HelpDesk.Framework.Messaging.IMessenger;

namespace Dratavo.HelpDesk.Service.Privacy.RestApi
{
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        public const string ServiceName = "privacy";

        public override string ConfigSectionName
        {
            get { return ServiceName; }
        }

        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This rule does not apply to Dependency Injection Bootstrapping (by definition they will couple classes)")]
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();

            // Framework registrations go in first, and Unity keeps the latest mapping for a type,
            // so any type mapped again below wins.
            base.RegisterTypes(container);

            // The factory runs on every resolution, so each PrivacyProvider gets the identity of
            // the thread's current principal at the moment it is built, and its tokens are
            // generated from that identity.
            container.RegisterType(typeof (ClaimsIdentity), new InjectionFactory(c => Thread.CurrentPrincipal.Identity));
            

            // The messenger is resolved once and registered as an instance under both interfaces,
            // so every consumer of either interface shares this one object.
            var messenger = container.Resolve<RestMessenger>();
            container.RegisterInstance<IMessenger>(messenger);
            container.RegisterInstance<IRestMessenger>(messenger);

            // Both provider interfaces map to PrivacyProvider, so code asking for the framework's
            // basic privacy provider gets this implementation.
            // The services the privacy operations reach, at their "restApis" entries (or the clients' defaults).
            var restApis = container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            container.RegisterType<ITicketService>(new InjectionFactory(c => new TicketServiceClient(restApis?.GetConfig("ticketRestApi"))));
            container.RegisterType<IUserInfoService>(new InjectionFactory(c => new UserInfoServiceClient(restApis?.GetConfig("userInfoRestApi"))));
            // The factory is constructed with this container itself rather than with a resolved
            // dependency.
            container.RegisterType<IServiceClientFactory, ServiceClientFactory>(new InjectionConstructor(container));
            container.RegisterType<IPrivacyProvider, PrivacyProvider>();
            container.RegisterType<Framework.RestApi.Providers.IBasicPrivacyProvider, PrivacyProvider>();

            // Registering the controller here lets the dependency resolver build it with the
            // provider mapped above injected.
            container.RegisterType<Controllers.PrivacyController>();

            Log.TraceEnd();
        }
    }
}
