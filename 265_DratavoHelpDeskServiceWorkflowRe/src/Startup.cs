/*
 * Sets up the workflow service. RegisterTypes registers the messenger's retry settings and a
 * single TicketUpdateHandler, built with clients for the ticket, reporter and e-mail services.
 * ConfigureMessaging subscribes to "Ticket.Updated" and rewraps each operation message as a
 * message that carries only the updated ticket, then passes it to that handler. The handler's
 * returned status becomes the subscriber's answer.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Workflow.RestApi.Handlers;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi
{
    /// <summary>
    /// Server for the Workflow service: on "Ticket.Updated" the ticket's reporter is sent the "TicketUpdated"
    /// notification through the e-mail service (<see cref="TicketUpdateHandler"/>); the reporter, e-mail and ticket
    /// services are the "reporterRestApi", "emailRestApi" and "ticketRestApi" entries of "restApis".
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "workflow";

        public override string ConfigSectionName => ServiceName;

        public override bool UseDependencyResolver => true;

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);

            var configurationManager = container.Resolve<IConfigurationManager>();
            var restApis = configurationManager.GetSection<RestApiConfigCollection>("restApis");
            // Registered as an instance: the retry settings are the RestMessenger part of the
            // "messaging" section, and the handler resolves them from the container.
            container.RegisterInstance<IMessageRetryConfig>(configurationManager.GetSection<MessagingConfigSection>("messaging").RestMessenger);
            // Container-controlled lifetime makes this one handler instance, built on first
            // resolve. If "restApis" is missing, each client receives a null config.
            container.RegisterType<TicketUpdateHandler>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => new TicketUpdateHandler(
                "TicketUpdated",
                new TicketActivitiesServiceClient(restApis?.GetConfig("ticketRestApi")),
                new ReporterServiceClient(restApis?.GetConfig("reporterRestApi")),
                new EmailServiceClient(restApis?.GetConfig("emailRestApi")),
                c.Resolve<ITokenGenerator>(),
                c.Resolve<IMessageRetryConfig>())));
        }

        protected override void ConfigureMessaging()
        {
            // Resolved once, before subscribing, so every message reaches the same handler
            // instance. Id, Name and TimeStamp are copied, so a redelivered message keeps its Id.
            // A null NewValue becomes null content rather than a serialized token.
            var ticketUpdateHandler = Container.Resolve<TicketUpdateHandler>();
            // The ticket service publishes the operation; the handler takes the ticket as it is after the update.
            Container.Resolve<RestMessenger>().Subscribe<OperationMessageContent<TicketModel>>("Ticket.Updated", message =>
                ticketUpdateHandler.Handle(new Message<TicketModel>(new JsonMessage
                {
                    Id = message.Id,
                    Name = message.Name,
                    TimeStamp = message.TimeStamp,
                    Content = message.TypedContent.NewValue == null ? null : JToken.FromObject(message.TypedContent.NewValue)
                })));
        }
    }
}
