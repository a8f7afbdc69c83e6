/*
 * Sets up the activity REST service plugin: it fills a Unity container with data providers,
 * clients for other services and one activity provider per activity type, then adds attachment and
 * email adapter middleware, Swagger documentation and a message subscription. The middleware,
 * Swagger and message-handling code resolve from the container that RegisterTypes fills. The keys
 * of the named IActivityTypeProvider registrations must match the keys of the dictionary built for
 * DefaultActivityProvider. The ticket handler sets Thread.CurrentPrincipal before it resolves
 * IActivityProvider, because the IPrincipal and ClaimsIdentity registrations read that principal
 * at resolve time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using Unity;
using Unity.Injection;
using Owin;
using log4net;
using QuillJS.Delta.Net;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Configuration;
using Dratavo.HelpDesk.Framework.SelfHost.Swagger;
using Dratavo.HelpDesk.Service.Activity.Database.Interface;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Activity.RestApi.Controllers;
using Dratavo.HelpDesk.Service.Activity.RestApi.Middleware;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers;
using Dratavo.HelpDesk.Service.Activity.RestApi.Providers.TypeProviders;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using Dratavo.HelpDesk.Service.Contracts.Email;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Activity.RestApi
{
    /// <summary>
    /// Server for the Activity Rest API.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// The name of this service. This must be unique from all other ServicePlugins.
        /// </summary>
        public const string ServiceName = "activity";

        /// <summary>
        /// The section of the configuration file that will contain service specific settings.
        /// </summary>
        public override string ConfigSectionName
        {
            // Returns the same "activity" string as ServiceName, which is also the key used to
            // look up this service's entry in the "services" section in
            // ConfigurePostAuthenticationMiddleware.
            get { return ServiceName; }
        }

        /// <summary>
        /// The list of Connection Strings that are required by this service.
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames
        {
            // This name must match the one read in RegisterTypes, where the connection string is
            // passed to every data provider.
            get { return new[] {"ActivityDatabaseConnection"}; }
        }

        /// <summary>
        /// Override this to have the DependencyResolver controlled by the parent server.
        /// </summary>
        public override bool UseDependencyResolver
        {
            // Returning true hands control of the DependencyResolver to the parent server.
            get { return true; }
        }

        /// <summary>
        /// Defines the interfaces (or types) of the RESTful APIs that must be discoverable by the parent server.
        /// </summary>
        public override IEnumerable<Type> RestApiTypes
        {
            // These are the interfaces of the two services fronted by the attachment and email
            // adapters added as middleware and documented in Swagger below.
            get { return new[] {typeof (IAttachmentService), typeof (IEmailService)}; }
        }

        /// <summary>
        /// Shared by RegisterTypes and both message handlers, which bracket their work with
        /// TraceBegin and TraceEnd.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RestMessenger));

        #region Service Plugin Startup

        /// <summary>
        /// Register the required types with the container.
        /// </summary>
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();

            // Runs before any Resolve in this method, so whatever the base registers is in place
            // when RestMessenger and IConfigurationManager are resolved.
            base.RegisterTypes(container);

            // One RestMessenger instance is registered under both interfaces, so IMessenger and
            // IRestMessenger resolve to the same object, including the messenger handed to
            // DefaultActivityProvider and the one used in ConfigureMessaging.
            var messenger = container.Resolve<RestMessenger>();
            container.RegisterInstance<IMessenger>(messenger);
            container.RegisterInstance<IRestMessenger>(messenger);

            //
            // Database 
            //   
            var connectionString = container.Resolve<IConfigurationManager>().GetConnectionString("ActivityDatabaseConnection");

            //for activity  
            container.RegisterType<IActivityDataProvider, ActivityDataProvider>(new InjectionConstructor(connectionString));
            //for ticket
            container.RegisterType<ITicketActivityDataProvider, TicketActivityDataProvider>(new InjectionConstructor(connectionString));
            //for attachment
            container.RegisterType<IAttachmentActivityDataProvider, AttachmentActivityDataProvider>(new InjectionConstructor(connectionString));
            //for control
            container.RegisterType<IRemoteControlActivityDataProvider, RemoteControlActivityDataProvider>(new InjectionConstructor(connectionString));
            //for note
            container.RegisterType<INoteActivityDataProvider, NoteActivityDataProvider>(new InjectionConstructor(connectionString));
            //for outboundemail
            container.RegisterType<IOutboundEmailActivityDataProvider, OutboundEmailActivityDataProvider>(new InjectionConstructor(connectionString));
            //for inboundemail
            container.RegisterType<IInboundEmailActivityDataProvider, InboundEmailActivityDataProvider>(new InjectionConstructor(connectionString));

            // Gets the same connection string as the activity-type providers around it.
            container.RegisterType<IActivityEmailAddressDataProvider, ActivityEmailAddressDataProvider>(new InjectionConstructor(connectionString));

            //for device capture
            container.RegisterType<IDeviceCaptureActivityDataProvider, DeviceCaptureActivityDataProvider>(new InjectionConstructor(connectionString));

            //
            // Clients of the services the providers call, at their "restApis" entries (or the clients' defaults)
            //
            var restApis = container.Resolve<IConfigurationManager>().GetSection<RestApiConfigCollection>("restApis");
            // The ?. passes null to every client when the "restApis" section is missing. Each
            // InjectionFactory builds a new client on each resolve. The activity and
            // attachment-activity clients both read the "activityRestApi" entry.
            container.RegisterType<IActivityService>(new InjectionFactory(c => new ActivityServiceClient(restApis?.GetConfig("activityRestApi"))));
            container.RegisterType<IAttachmentActivityService>(new InjectionFactory(c => new AttachmentActivityServiceClient(restApis?.GetConfig("activityRestApi"))));
            container.RegisterType<IAttachmentService>(new InjectionFactory(c => new AttachmentServiceClient(restApis?.GetConfig("attachmentsRestApi"))));
            container.RegisterType<IEmailService>(new InjectionFactory(c => new EmailServiceClient(restApis?.GetConfig("emailRestApi"))));
            container.RegisterType<IUserInfoService>(new InjectionFactory(c => new UserInfoServiceClient(restApis?.GetConfig("userInfoRestApi"))));
            container.RegisterType<IMcConnectionsService>(new InjectionFactory(c => new McConnectionsServiceClient(restApis?.GetConfig("accountRestApi"))));
            

            //
            // IActivity providers
            //
            
            container.RegisterType<IGeneralActivityProvider, GeneralActivityProvider>(new InjectionConstructor(new ResolvedParameter(typeof(IActivityDataProvider)), false));
            // Each name here is also a key in the dictionary built in the IActivityProvider
            // factory. A new activity type needs both a named registration and a dictionary entry,
            // or it never reaches DefaultActivityProvider.
            container.RegisterType<IActivityTypeProvider, TicketActivityProvider>("ticket"); 
            container.RegisterType<IActivityTypeProvider, AttachmentActivityProvider>("attachment");
            container.RegisterType<IActivityTypeProvider, RemoteControlActivityProvider>("remotecontrol");
            // Registers the same GeneralActivityProvider class under "standalonerc", but its
            // second constructor argument is true, while the unnamed IGeneralActivityProvider
            // registration above passes false.
            container.RegisterType<IActivityTypeProvider, GeneralActivityProvider>(
                "standalonerc", 
                new InjectionConstructor(new ResolvedParameter(typeof (IActivityDataProvider)), true));
            container.RegisterType<IActivityTypeProvider, NoteActivityProvider>("note");
            container.RegisterType<IActivityTypeProvider, OutboundEmailActivityProvider>("outboundemail");
            container.RegisterType<IActivityTypeProvider, InboundEmailActivityProvider>("inboundemail");
            container.RegisterType<IActivityTypeProvider, DeviceCaptureActivityProvider>("devicecapture");

            //auth providers 
            container.RegisterType<IPrincipal>(new InjectionFactory(c => Thread.CurrentPrincipal));
            // Evaluated on each resolve, so it returns the identity of whatever principal is on
            // the calling thread at that moment, such as the one the ticket handler sets just
            // before it resolves IActivityProvider.
            container.RegisterType<ClaimsIdentity>(new InjectionFactory(c => Thread.CurrentPrincipal.Identity));

            // 
            // provider provider :)  a little recursive but we need it 
            //

            container.RegisterType<IActivityProvider>(new InjectionFactory(c =>
            {
                // This factory runs on each resolve of IActivityProvider, so every call builds a
                // new DefaultActivityProvider with fresh type providers.
                var generalActivityProvider = c.Resolve<IGeneralActivityProvider>();
                // A repeated key in this initializer would throw ArgumentException when
                // IActivityProvider is resolved, not at registration, because the dictionary is
                // only built inside the factory.
                var activityTypeProviderList = new Dictionary<string, IActivityTypeProvider>
                {
                    {"ticket", c.Resolve<IActivityTypeProvider>("ticket")},
                    {
                        "attachment",
                        c.Resolve<IActivityTypeProvider>("attachment")
                    },
                    {
                        "remotecontrol",
                        c.Resolve<IActivityTypeProvider>("remotecontrol")
                    },
                    {
                        "standalonerc",
                        c.Resolve<IActivityTypeProvider>("standalonerc")
                    },
                    {"note", c.Resolve<IActivityTypeProvider>("note")},
                    {
                        "outboundemail",
                        c.Resolve<IActivityTypeProvider>("outboundemail")
                    },
                    {
                        "inboundemail",
                        c.Resolve<IActivityTypeProvider>("inboundemail")
                    },
                    {
                        "devicecapture",
                        c.Resolve<IActivityTypeProvider>("devicecapture")
                    },
                };

                var messenger = c.Resolve<IMessenger>();

                // The general provider, the type providers keyed by name and the shared messenger
                // are all passed in together.
                return new DefaultActivityProvider(generalActivityProvider, activityTypeProviderList, messenger);
            }));

            // 
            // controllers
            //
            container.RegisterType<ActivityController>();

            //
            // privacy
            //
            container.RegisterType<IBasicPrivacyProvider, ActivityPrivacyProvider>();

            // Closes the trace that TraceBegin opened at the top of RegisterTypes.
            Log.TraceEnd();
        }

        /// <summary>
        /// Adds the attachment adapter and then the email adapter after the base middleware, so
        /// requests reach them in that order.
        /// </summary>
        protected override void ConfigurePostAuthenticationMiddleware(IAppBuilder appBuilder)
        {
            base.ConfigurePostAuthenticationMiddleware(appBuilder);

            // Casts the "services" section and takes the entry named by ServiceName, "activity".
            var serviceConfigSection = ((ServiceConfigCollection) Container.Resolve<IConfigurationManager>().GetSection("services")).GetConfig(ServiceName);

            // The connection and service factories defer all work until an adapter calls them.
            // Each call re-reads configuration or resolves from the container, so each caller gets
            // whatever the container returns at that time.
            Func<IRestApiConnection> createAttachmentsConnection = () =>
            {
                // Unlike RegisterTypes, this does not use ?., so calling the factory throws if the
                // "restApis" section is missing.
                RestApiConfigCollection restApiConfigCollection = (RestApiConfigCollection)Container.Resolve<IConfigurationManager>().GetSection("restApis");
                return new RestApiConnection(restApiConfigCollection.GetConfig("attachmentsRestApi"), false);
            };

            Func<IRestApiConnection> createEmailConnection = () =>
            {
                RestApiConfigCollection restApiConfigCollection = (RestApiConfigCollection)Container.Resolve<IConfigurationManager>().GetSection("restApis");
                return new RestApiConnection(restApiConfigCollection.GetConfig("emailRestApi"), false);
            };

            // The adapters receive this delegate rather than an instance, and IActivityProvider's
            // factory builds a new DefaultActivityProvider on each call.
            Func<IActivityProvider> createActivityProvider = () =>
            {
                IActivityProvider activityProvider = Container.Resolve<IActivityProvider>();
                return activityProvider;
            };

            Func<IUserInfoService> createUserInfoService = () =>
            {
                var userInfoService = Container.Resolve<IUserInfoService>();
                return userInfoService;
            };

            Func<IEmailService> createEmailService = () =>
            {
                var emailService = Container.Resolve<IEmailService>();
                return emailService;
            };

            Func<IAttachmentActivityService> createActivityAttachmentService = () =>
            {
                var attachmentActivityService = Container.Resolve<IAttachmentActivityService>();
                return attachmentActivityService;
            };

            // Both adapters get the same ValraNix client and temporary token lifetime in seconds
            // from this section.
            var oauthSection = Container.Resolve<OAuthConfigSection>();
            appBuilder
                .Use<AttachmentsServiceAdapter>(
                    serviceConfigSection,
                    createAttachmentsConnection,
                    createActivityProvider,
                    oauthSection.ValraNixClient,
                    oauthSection.ValraNixProvider.TemporaryTokenExpireTimeInSeconds
                    )
                .Use<EmailServiceAdapter>(
                    serviceConfigSection,
                    createEmailConnection,
                    createActivityProvider,
                    createUserInfoService,
                    createActivityAttachmentService,
                    oauthSection.ValraNixClient,
                    oauthSection.ValraNixProvider.TemporaryTokenExpireTimeInSeconds,
                    createEmailService
                    );
        }


        /// <summary>
        /// Configure the Swagger documentation options for the service.
        /// </summary>
        protected override void ConfigureSwagger(HttpConfiguration config, IUnityContainer unityContainer)
        {
            // These delegates build the same attachment and email connections as the middleware
            // factories, for the Swagger adapters.
            Func<IRestApiConnection> createAttachmentsConnection = () =>
            {
                RestApiConfigCollection restApiConfigCollection = (RestApiConfigCollection)Container.Resolve<IConfigurationManager>().GetSection("restApis");
                return new RestApiConnection(restApiConfigCollection.GetConfig("attachmentsRestApi"), false);
            };

            Func<IRestApiConnection> createEmailConnection = () =>
            {
                RestApiConfigCollection restApiConfigCollection = (RestApiConfigCollection)Container.Resolve<IConfigurationManager>().GetSection("restApis");
                return new RestApiConnection(restApiConfigCollection.GetConfig("emailRestApi"), false);
            };

            var swaggerConfiguration = new SwaggerStartup();

            // The Swagger adapters take the version from this SwaggerStartup, so the destination
            // API version shown matches the version it documents.
            var attachmentsAdapter = AttachmentsServiceAdapter.GetSwaggerAdapter(createAttachmentsConnection);
            attachmentsAdapter.DestinationApiVersion = swaggerConfiguration.ApiVersion;

            var emailAdapter = EmailServiceAdapter.GetSwaggerAdapter(createEmailConnection);
            emailAdapter.DestinationApiVersion = swaggerConfiguration.ApiVersion;

            // Resolved from the unityContainer parameter, while the connection factories above use
            // the Container property.
            var xmlReader = unityContainer.Resolve<XmlDocumentationReader>();

            swaggerConfiguration.ConfigureSwagger(config, GetXmlCommentsPath(), xmlReader, attachmentsAdapter, emailAdapter);
        }


        /// <summary>
        /// Configure the messages to be subscribed to.
        /// </summary>
        protected override void ConfigureMessaging()
        {
            // The explicit Func cast is needed because two TicketUpdatedMessageHandler overloads
            // exist, and it selects the one taking OperationMessageContent<TicketModel>.
            IMessenger messenger = this.Container.Resolve<IMessenger>();
            messenger.Subscribe<OperationMessageContent<TicketModel>>(
                "Ticket.Created",
                (Func<IMessage<OperationMessageContent<TicketModel>>, ResponseStatus>)
                this.TicketUpdatedMessageHandler);
        }

        /// <summary>
        /// Handle the ticket created or updated message.
        /// </summary>
        private ResponseStatus TicketUpdatedMessageHandler(IMessage<OperationMessageContent<TicketModel>> message)
        {
            Log.TraceBegin();

            // NewValue is the ticket as sent in the message content, and only its TicketId and
            // CreationUserId are used below.
            var ticket = message.TypedContent.NewValue;
            Log.InfoFormat("Received message of ticket created/updated with ID: {0}", ticket.TicketId);
            
            // The handler runs with no request user, so it builds a principal whose UserId claim
            // is the ticket creator.
            ClaimsIdentity identity = new ClaimsIdentity(new GenericIdentity("Activity"));
            identity.AddClaim(new Claim("UserId", ticket.CreationUserId.ToString()));
            
            // This must happen before the Resolve below, because the IPrincipal and ClaimsIdentity
            // factories registered earlier read Thread.CurrentPrincipal when the providers are
            // built.
            Thread.CurrentPrincipal = new ClaimsPrincipal(identity);

            IActivityProvider provider = this.Container.Resolve<IActivityProvider>();
            // Only TicketId is set on the model, and the same identity is passed explicitly.
            provider.CreateOrUpdateActivity(new TicketActivityModel() { TicketId = ticket.TicketId }, identity);

            Log.TraceEnd();
            // Returns Completed whenever the steps above finish; an exception thrown by the
            // provider is not caught here.
            return ResponseStatus.Completed;
        }

        /// <summary>
        /// Does the same work for a message whose content is a bare TicketModel rather than an
        /// OperationMessageContent wrapper.
        /// </summary>
        private ResponseStatus TicketUpdatedMessageHandler(IMessage<TicketModel> message)
        {
            Log.TraceBegin();
            var ticket = message.TypedContent;

            Log.InfoFormat("Received message of ticket created/updated with ID: {0}", ticket.TicketId);

            ClaimsIdentity identity = new ClaimsIdentity(new GenericIdentity("Activity"));
            identity.AddClaim(new Claim("UserId", ticket.CreationUserId.ToString()));

            Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
            IActivityProvider provider = this.Container.Resolve<IActivityProvider>();
            provider.CreateOrUpdateActivity(new TicketActivityModel() { TicketId = ticket.TicketId }, identity);
            
            Log.TraceEnd();
            return ResponseStatus.Completed;
        }

        public override bool HasPublicApi
        {
            // Always false for this service.
            get { return false; }
        }

        #endregion
    }
}
