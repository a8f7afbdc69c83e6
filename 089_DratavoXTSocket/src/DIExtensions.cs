/*
 * Registers this library's services in a Microsoft dependency injection collection for two roles.
 * The consumer role adds client connection, channel and query services. The producer role adds the
 * RPC server, the channel server, the XTS controllers, the request commands and the IAM
 * collectors. Both roles start with AddSharedServices, then add their own set, then branch on
 * PlatformUtil.currentPlatform to add Windows or Linux services. The producer path starts from a
 * public overload that runs a configuration callback on a FeatureDirectory.Builder, whose feature
 * descriptors and XtsApplication are then registered. Every method returns the same collection so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Dratavo.XTSocket.Common;
using Dratavo.XTSocket.Common.Controllers;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Ipc.Controller;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Services;
using Dratavo.XTSocket.Ipc.Services.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Factories;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Commands.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Utils;
using Dratavo.XTSocket.Transform.Collectors;
using Dratavo.XTSocket.Transform.Collectors.Factories;
using Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Interfaces;
using Dratavo.XTSocket.Transform.Schema;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Iam.Core;
using Dratavo.XTSocket.Iam.Collectors;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Dratavo.XTSocket.Error.Schema.build;
using Dratavo.XTSocket.Utils;
using Dratavo.XTSocket.Linux;
using Dratavo.XTSocket.Windows;
using Dratavo.XTSocket.OS;


namespace Dratavo.XTSocket
{
    public static class DIExtensions
    {
        /// <summary>
        /// Consumer entry point; it adds only the consumer and shared registrations, none of the
        /// producer or feature ones.
        /// </summary>
        public static IServiceCollection AddXtSockConsumerServices(this IServiceCollection services)
        {
            services.UseXtsConsumerServices();

            return services;
        }

        public static IServiceCollection AddXtSockProducerServices(
            this IServiceCollection services,
            Action<FeatureDirectory.Builder> configure)
        {
            // Builder's constructor is internal, so outside callers get a builder only through
            // this callback, which runs before any registration so the builder is filled when it
            // is read.
            var config = new FeatureDirectory.Builder();
            configure(config);

            services.AddXtSockProducerServices(config);

            return services;
        }

        /// <summary>
        /// Registers DisabledAuthController for IAuthController as a transient. With the standard
        /// container a single-service resolve returns the last registration for a type, so whether
        /// this takes effect depends on where it is called relative to any other IAuthController
        /// registration.
        /// </summary>
        public static IServiceCollection DisableXtSockAuthentication(
            this IServiceCollection services)
        {
            services.AddTransient<IAuthController, DisabledAuthController>();

            return services;
        }

        /// <summary>
        /// Adds the builder's feature descriptors with TryAdd, which skips a descriptor whose
        /// service type is already in the collection, and then the producer services built around
        /// the builder's XtsApplication.
        /// </summary>
        internal static IServiceCollection AddXtSockProducerServices(
            this IServiceCollection services, FeatureDirectory.Builder config)
        {

            //register features
            services.TryAdd(config.GetIFeaturesToRegister());

            services.UseXtsProducerServices(config.GetXtsApplication());

            return services;
        }

        /// <summary>
        /// The XtsApplication is registered as the given instance, so everything that resolves it
        /// sees the same object the builder filled.
        /// </summary>
        private static IServiceCollection UseXtsProducerServices(
            this IServiceCollection services, XtsApplication xtsApp)
        {
            //register singleton IpcOptions instance and other common services
            services.AddSharedServices();

            //register basic services
            services.AddHostedService<RpcServerService>();

            #region XTS
            //register standard XTS services
            services.AddSingleton(xtsApp);
            services.AddSingleton<ITransmitter, Transmitter>();
            services.AddSingleton<IEvent, EventController>();
            services.AddSingleton<IMessenger, MessageController>();
            services.AddSingleton<IXtsHostService, XtsHostService>();
            services.AddSingleton<IDataCollectorController, DataCollectorController>();
            // SubscriptionController and DataHandler are transient, so each resolve builds a new
            // one, unlike the singleton controllers around them.
            services.AddTransient<ISubscriptionController, SubscriptionController>();
            services.AddSingleton<IConsumersDictionary, ConsumersDictionary>();
            services.AddTransient<DataHandler>();
            services.AddCollectorFactories();
            #endregion XTS

            #region IPC Transport RpcLayer
            //register ipc services
            services.AddTransient<IRequestHandler, RequestHandler>();
            // ConnectionService is registered once by its concrete type and the next two lines
            // forward both interfaces to that registration, so request serving and acknowledgement
            // handling share one instance; mapping each interface straight to ConnectionService
            // would give each its own instance.
            services.AddSingleton<ConnectionService>();
            services.AddSingleton<Ipc.Transport.RpcLayer.Interfaces.IRequest.IRequestServer>(sp => sp.GetRequiredService<ConnectionService>());
            services.AddSingleton<IAcknowledgementHandler>(sp => sp.GetRequiredService<ConnectionService>());
            services.AddSingleton<ICommandFactory, CommandFactory>();
            services.AddSingleton<IServer, Server>();
            #endregion IPC Transport RpcLayer

            #region IPC Transport ChannelLayer
            // Same forwarding pattern: IServerChannel and IMessageHandler both resolve to this one
            // ServerChannel instance.
            services.AddSingleton<ServerChannel>();
            services.AddSingleton<IServerChannel>(sp => sp.GetRequiredService<ServerChannel>());
            services.AddSingleton<IMessageHandler>(sp => sp.GetRequiredService<ServerChannel>()); //for communication between serverchannel in ChannelLayer and message controller in xts layer
            #endregion

            #region IPC request commands
            services.AddRequestCommands();
            #endregion IPC request commands

            //register other necessary services
            services.AddTransient<SchemaBuilder>();

            #region IAM
            // IAM services
            services.AddSingleton<IamFactory>();
            // All IAM types are singletons; the four collectors are registered only under their
            // concrete types, so they can be resolved only by class, not through an interface.
            services.AddSingleton<EventDispatcher>();
            services.AddSingleton<IIamController, IamControllerImpl>();
            services.AddSingleton<AppCollector>();
            services.AddSingleton<PerformanceCollector>();
            services.AddSingleton<MemoryCollector>();
            services.AddSingleton<StorageCollector>();
            #endregion IAM

            //configure services specific to the platform
            switch (PlatformUtil.currentPlatform)
            {
                case Platform.Windows:
                    services.AddWindowsProducerServices();
                    break;
                case Platform.Linux:
                    services.AddLinuxProducerServices();
                    break;
                default:
                    // The check runs during registration, so an unsupported operating system fails
                    // while the host is being configured, not on first use.
                    throw new NotSupportedException("Current Platform is not supported by XT socket");
            }

            return services;
        }

        /// <summary>
        /// Consumer registrations are mostly transient, so each resolve of the client, connections,
        /// channels and response manager gets its own instance.
        /// </summary>
        internal static IServiceCollection UseXtsConsumerServices(this IServiceCollection services)
        {
            //register singleton IpcOptions instance and other common services
            services.AddSharedServices();

            //register XtSocket client
            services.AddTransient<IXtSocket, XtSocket>();

            #region IPC
            //register a connection instance for sending and receiving messages
            services.AddTransient<IpcConnection>();
            // Each call of this delegate resolves a new IpcConnection because the target is
            // transient, so one injected delegate can open several connections.
            services.AddTransient<Func<IpcConnection>>(sp => () => sp.GetRequiredService<IpcConnection>());
            services.AddTransient<ISocketController, SocketController>();

            //register a ipc connection new instance for sending and receiving messages
            services.AddTransient<IConnection, ConnectionController>();
            services.AddTransient<Func<IConnection>>(sp => () => sp.GetRequiredService<IConnection>());

            //register ResponseManager instance for sending and receiving internal responses for messages
            services.AddTransient<IResponse, ResponseManager>();

            //register transport services for IPC
            services.AddTransient<IClient, Client>();
            services.AddTransient<IClientChannel, ClientChannel>();
            services.AddTransient<IQueryCompletion, QueryCompletion>();
            // The delegate itself is a singleton, but each call still returns a new
            // QueryCompletion since that registration is transient.
            services.AddSingleton<Func<IQueryCompletion>>(sp => () => sp.GetRequiredService<IQueryCompletion>());
            #endregion IPC

            //register services specific to the platform
            switch (PlatformUtil.currentPlatform)
            {
                case Platform.Windows:
                    services.AddWindowsConsumerServices();
                    break;
                case Platform.Linux:
                    services.AddLinuxConsumerServices();
                    break;
                default:
                    throw new NotSupportedException("Current Platform is not supported by XT socket");
            }


            // Register IClientSocket factory - always returns new instance
            services.AddTransient<Func<Common.SocketLayer.Interfaces.IClientSocket>>(sp => () => sp.GetRequiredService<Common.SocketLayer.Interfaces.IClientSocket>());

            return services;
        }

        // when only add common services

        private static IServiceCollection AddSharedServices(this IServiceCollection services)
        {
            // Shared by both roles, so anything registered here exists for consumers and producers
            // alike.
            services.AddCommonServices();

            #region IPC utils
            services.AddSingleton<IProcessUtil, ProcessUtil>();
            services.AddSingleton<IDeserializer, Deserializer>();
            // Creates a SocketIoController for a given socket with new rather than through the
            // container, taking the logger from GetService; the null-forgiving operator only
            // silences the nullable warning and does not stop a null from reaching the
            // constructor.
            services.AddTransient<Func<Common.SocketLayer.Interfaces.ISocket, ISocketIo>>(provider => socket => new SocketIoController(socket, provider.GetService<ILogger<SocketIoController>>()!));
            #endregion IPC

            services.AddTransient<ErrorHandler>();

            //configure common services specific to the platform
            switch (PlatformUtil.currentPlatform)
            {
                case Platform.Windows:
                    services.AddWindowsSharedServices();
                    break;
                case Platform.Linux:
                    services.AddLinuxSharedServices();
                    break;
                default:
                    // For an unsupported platform this is the first switch to throw, because both
                    // role methods call AddSharedServices before their own platform switch.
                    throw new NotSupportedException("Current Platform is not supported by XT socket");
            }

            return services;
        }

        /// <summary>
        /// Adds request commands to the dependency injection container.
        /// </summary>
        private static IServiceCollection AddRequestCommands(this IServiceCollection services)
        {
            // Each RequestType key maps to one command class, and every keyed resolve creates a
            // new command. A key with no line here has no keyed ICommand, so a required keyed
            // resolve for it throws; RequestType.UnregisterCallback, for example, is served by
            // UnregisterCommand.
            services.AddKeyedTransient<ICommand, ConnectAckCommand>(RequestType.ConnectAck);
            services.AddKeyedTransient<ICommand, GetInfoCommand>(RequestType.GetInfo);
            services.AddKeyedTransient<ICommand, GetSchemaCommand>(RequestType.GetSchema);
            services.AddKeyedTransient<ICommand, GetSocketVersionCommand>(RequestType.GetSocketVersion);
            services.AddKeyedTransient<ICommand, InitCommand>(RequestType.Init);
            services.AddKeyedTransient<ICommand, IsValidationEnabledCommand>(RequestType.IsValidationEnabled);
            services.AddKeyedTransient<ICommand, MessageCommand>(RequestType.Message);
            services.AddKeyedTransient<ICommand, RequestDataCommand>(RequestType.RequestData);
            services.AddKeyedTransient<ICommand, SubscribeCommand>(RequestType.Subscribe);
            services.AddKeyedTransient<ICommand, UnregisterCommand>(RequestType.UnregisterCallback);
            services.AddKeyedTransient<ICommand, GetMetadataCommand>(RequestType.GetMetadata);

            return services;
        }

        /// <summary>
        /// Registers the three collector factories together with a Func&lt;ILogger&lt;T&gt;&gt; for
        /// each collector type; each call of such a delegate resolves the logger from the provider
        /// that built the delegate.
        /// </summary>
        private static IServiceCollection AddCollectorFactories(this IServiceCollection services)
        {

            services.AddTransient<IDataCollectorFactory, DataCollectorFactory>();
            services.AddTransient<Func<ILogger<DataCollector>>>(sp => () => sp.GetRequiredService<ILogger<DataCollector>>());

            services.AddTransient<ISchemaCollectorFactory, SchemaCollectorFactory>();
            services.AddTransient<Func<ILogger<SchemaCollector>>>(sp => () => sp.GetRequiredService<ILogger<SchemaCollector>>());

            services.AddTransient<IInfoCollectorFactory, InfoCollectorFactory>();
            services.AddTransient<Func<ILogger<InfoCollector>>>(sp => () => sp.GetRequiredService<ILogger<InfoCollector>>());

            return services;
        }

    }
}
