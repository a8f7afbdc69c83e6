/*
 * Boots the history service. It names the configuration section and connection string, and
 * registers the messenger, data provider, configuration provider and controller with Unity. It
 * also subscribes one handler to ticket, activity and group change messages. Each received message
 * resolves a new HistoryController from the container, which stores a history row through
 * HandleMessage. ConfigureMessaging resolves the IMessenger that RegisterTypes registers, so it
 * depends on that registration having run.
 */
namespace Dratavo.HelpDesk.Service.History.RestApi
{
    using System;
    using System.Collections.Generic;
    using Framework.Configuration.Database.Interface;
    using Framework.Configuration.Providers;
    using log4net;
    using Unity;
    using Unity.Injection;
    using Database.Interface;
    using Framework.Core.Configuration;
    using Framework.Core;
    using Framework.Messaging;
    using Framework.RestApi.Models;
    using Controllers;
    using Framework.SelfHost;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class Startup: ServiceStartup
    {
        /// <summary>
        /// This value is also returned as ConfigSectionName, so the service reads its settings from
        /// the section named history.
        /// </summary>
        public const string ServiceName = "history";

        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        public override string ConfigSectionName
        {
            get { return ServiceName; }
        }

        /// <summary>
        /// This name must match the one read in RegisterTypes, because the same literal appears in
        /// both places.
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames
        {
            get { return new[] { "HistoryDatabaseConnection" }; }
        }

        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This rule does not apply to Dependency Injection Bootstrapping (by definition they will couple classes)")]
        protected override void RegisterTypes(IUnityContainer container)
        {
            Log.TraceBegin();
            // Base registrations run first, and the RestMessenger and IConfigurationManager
            // resolves below follow them.
            base.RegisterTypes(container);

            // Resolve a reference to the messenger and register as other interfaces
            var messageBus = container.Resolve<RestMessenger>();
            // One RestMessenger instance is registered under both interfaces, so resolving either
            // interface yields the same object.
            container.RegisterInstance<IMessenger>(messageBus);
            container.RegisterInstance<IRestMessenger>(messageBus);

            var configManager = container.Resolve<IConfigurationManager>();
            // The connection string is read once here and passed to both the data provider and the
            // settings provider below.
            var dataCnxString = configManager.GetConnectionString("HistoryDatabaseConnection");

            // InjectionConstructor passes the string to the provider's constructor. With no
            // lifetime manager given, Unity builds a new provider on each resolve, so each
            // controller gets its own.
            container.RegisterType<IHistoryDataProvider, HistoryDataProvider>(new InjectionConstructor(dataCnxString));
            
            // Unity 5 takes a factory without a mapped type.
            container.RegisterFactory<Framework.Configuration.Providers.IConfigurationProvider>(c => new DefaultConfigurationProvider(new SettingsDataProvider(dataCnxString)));

            // RecordOperationMessageHandler resolves this registration once per message and
            // disposes each instance after use.
            container.RegisterType<Controllers.HistoryController>();

            Log.TraceEnd();
        }

        protected override void ConfigureMessaging()
        {
            // Resolves the RestMessenger instance registered in RegisterTypes.
            var mqMgr = this.Container.Resolve<IMessenger>();
            // Every subscription routes to the same handler. The payload's Operation, not the
            // message name, decides how HandleMessage treats a message, and only Update payloads
            // are trimmed.
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Created", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Updated", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Deleted", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Device.Created", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Device.Deleted", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Ticket.Created", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Ticket.Updated", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Ticket.Deleted", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Tag.Created", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Ticket.Association.Tag.Deleted", RecordOperationMessageHandler);
            // Activity message names come from MessageNames.Activity with the activity kind. Each
            // kind gets only the events listed: note has Created and Updated, and both email kinds
            // have only Created.
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Updated("note"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("note"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Deleted("attachment"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("attachment"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Deleted("devicecapture"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("devicecapture"), RecordOperationMessageHandler);

            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("inboundemail"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("outboundemail"), RecordOperationMessageHandler);

            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("remotecontrol"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Updated("remotecontrol"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Deleted("remotecontrol"), RecordOperationMessageHandler);

            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Created("standalonerc"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Updated("standalonerc"), RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>(MessageNames.Activity.Deleted("standalonerc"), RecordOperationMessageHandler);

            // The base messaging setup runs between the activity subscriptions and the group
            // subscriptions, so the group ones are added after it returns.
            base.ConfigureMessaging();

            mqMgr.Subscribe<OperationMessageContent<object>>("Group.Created", RecordOperationMessageHandler);
            mqMgr.Subscribe<OperationMessageContent<object>>("Group.Updated", RecordOperationMessageHandler);

        }

        /// <summary>
        /// Builds a fresh controller per message and disposes it whether HandleMessage returns or
        /// throws. The controller's status is passed back to the messenger unchanged.
        /// </summary>
        private ResponseStatus RecordOperationMessageHandler(IMessage<OperationMessageContent<object>> message)
        {
            using (var controller = this.Container.Resolve<HistoryController>())
            {
                return controller.HandleMessage(message);
            }
        }

        /// <summary>
        /// Overrides the base to report that this service exposes no public API.
        /// </summary>
        public override bool HasPublicApi => false;
    }
}
