/*
 * Sets up the attachment service host by naming its config section and its single database
 * connection, filling a Unity container, starting a recurring job and subscribing to delete
 * messages. RegisterTypes shares one RestMessenger under both messenger interfaces, builds
 * configuration from the attachment database and maps provider interfaces to implementations.
 * PostConfiguration hooks job error logging and then starts the scheduler, which runs
 * expired-download cleanup. ConfigureMessaging routes attachment delete operations to a handler
 * that removes the referenced file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Models;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using Unity;
using Unity.Injection;
using Owin;
using FluentScheduler;
using log4net;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi
{
    /// <summary>
    /// The initializer class used to configure module specific configuration
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// One logger shared by the scheduler error hook and the message handler.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (Startup));

        /// <inheritdoc />
        public override string ConfigSectionName
        {
            get { return "attachment"; }
        }

        /// <inheritdoc />
        public override IEnumerable<string> ConnectionStringNames
        {
            get
            {
                // Must match the name read in RegisterTypes, or the configuration provider gets no
                // connection string.
                yield return "AttachmentDatabaseConnection";
            }
        }

        /// <inheritdoc />
        public override bool UseDependencyResolver { get { return true; } }

        /// <inheritdoc />
        protected override void RegisterTypes(IUnityContainer container)
        {
            // Runs first so the resolves below see whatever registrations the base class adds.
            base.RegisterTypes(container);

            // One instance is registered under both interfaces, so subscribers and senders use the
            // same messenger object.
            RestMessenger messageBusRestMessenger = container.Resolve<RestMessenger>();

            container.RegisterInstance<IMessenger>(messageBusRestMessenger);
            container.RegisterInstance<IRestMessenger>(messageBusRestMessenger);

            IConfigurationManager configurationManager = container.Resolve<IConfigurationManager>();
            // Read once here and captured by the factory below.
            String connectionString = configurationManager.GetConnectionString("AttachmentDatabaseConnection");

            // With Unity's default transient lifetime, each resolve builds a new provider over the
            // same connection string.
            container.RegisterFactory<IConfigurationProvider>(
                c => new DefaultConfigurationProvider(new SettingsDataProvider(connectionString)));
           // The config is read again on every resolve, for example each time a
           // UniqueMultipartFormDataStreamProvider is built.
           container.RegisterType<AttachmentServiceConfig>(new InjectionFactory(
                ctnr => ctnr.Resolve<IConfigurationProvider>().ReadConfiguration<AttachmentServiceConfig>()));

            container.RegisterType<IFolderProvider, FolderProvider>();
            container.RegisterType<IThumbnailProvider, DefaultThumbnailProvider>();
            container.RegisterType<IAttachmentProvider, DefaultAttachmentProvider>();
            container.RegisterType<UniqueMultipartFormDataStreamProvider>();
            container.RegisterType<IDownloadProvider, FolderDownloadProvider>();
            container.RegisterType<SchedulerRegistry>();
        }

        /// <inheritdoc />
        protected override void PostConfiguration(IAppBuilder appBuilder)
        {
            // Attached before Initialize because the registry runs its cleanup immediately, and an
            // exception in that first run would otherwise not be logged.
            JobManager.JobException += JobManager_JobException;
            // Resolving through the container injects the registered FolderDownloadProvider into
            // the registry constructor.
            JobManager.Initialize(Container.Resolve<SchedulerRegistry>());
        }

        /// <summary>
        /// Configures the webapi messaging.
        /// </summary>
        protected override void ConfigureMessaging()
        {
            // The generic type argument selects the handler overload that takes
            // OperationMessageContent.
            Container.Resolve<IMessenger>().Subscribe<OperationMessageContent<AttachmentActivityModel>>(
                MessageNames.Action.Delete("attachment"), AttachmentActivityDeletedMessageHandler);
        }

        private void JobManager_JobException(FluentScheduler.JobExceptionInfo sender, FluentScheduler.UnhandledExceptionEventArgs e)
        {
            Log.ErrorFormat("Exception from scheduled job. {0}", e.ExceptionObject);
        }

        private ResponseStatus AttachmentActivityDeletedMessageHandler(
            IMessage<OperationMessageContent<AttachmentActivityModel>> message)
        {
            Log.TraceBegin();
            OperationMessageContent<AttachmentActivityModel> attachmentActivityModel = message.TypedContent;
            Log.InfoFormat("Received message of attachment activity deleted with ID: {0}",
                attachmentActivityModel.ElementId);

            var attachmentProvider = Container.Resolve<IAttachmentProvider>();
            // OldValue holds the deleted activity; when it is null there is no file id, so no file
            // is deleted, but the message still reports success.
            if (attachmentActivityModel.OldValue != null)
            {
                attachmentProvider.DeleteAttachment(attachmentActivityModel.OldValue.FileId);
            }

            Log.TraceEnd();

            return ResponseStatus.Success;
        }

        private ResponseStatus AttachmentActivityDeletedMessageHandler(IMessage<AttachmentActivityModel> message)
        {
            Log.TraceBegin();
            AttachmentActivityModel attachmentActivityModel = message.TypedContent;
            Log.InfoFormat("Received message of attachment activity deleted with ID: {0}",
                attachmentActivityModel.ActivityId);

            var attachmentProvider = Container.Resolve<IAttachmentProvider>();
            attachmentProvider.DeleteAttachment(attachmentActivityModel.FileId);

            Log.TraceEnd();

            return ResponseStatus.Success;
        }
    }
}
