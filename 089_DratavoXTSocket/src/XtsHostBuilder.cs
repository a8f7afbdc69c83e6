namespace Dratavo.XTSocket
{
    using FeatureDirectory;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Dratavo.XTSocket.Ipc.Interfaces;
    using Dratavo.XTSocket.Ipc.Services.Interfaces;

    /// <summary>
    /// Provides extension methods for configuring the XTSocket host builder.
    /// </summary>
    public static class XtsHostBuilder
    {
        /// <summary>
        /// Holds the provider built by CreateXtsHostService; it stays null until that method runs,
        /// and ConfigureFeatureDirectory never sets it.
        /// </summary>
        private static IServiceProvider serviceProvider = null;

        /// <summary>
        /// Configures the feature directory for the host builder.
        /// </summary>
        /// <param name="builder">The host builder to configure.</param>
        /// <param name="configure">The action to configure the feature directory.</param>
        /// <returns>The configured host builder.</returns>
        public static IHostBuilder ConfigureFeatureDirectory(this IHostBuilder builder, Action<Builder> configure)
        {
            // The configure callback runs once, right away, so the services registered later see
            // the options as they stood when this returned.
            Builder config = new();
            configure(config);
            builder.ConfigureServices(services =>
            {
                DIExtensions.AddXtSockProducerServices(services, config);
            });

            return builder;
        }


        /// <summary>
        /// Creates an instance of the <see cref="IXtsHostService"/> using the specified configuration.
        /// </summary>
        /// <param name="configure">An action to configure the feature directory.</param>
        /// <returns>An instance of <see cref="IXtsHostService"/>.</returns>
        public static IXtsHostService CreateXtsHostService(Action<Builder> configure)
        {
            // After the first call, later calls reuse the cached provider and ignore their
            // configure action, so only the first configuration ever applies.
            if (serviceProvider != null)
            {
                return serviceProvider.GetRequiredService<IXtsHostService>();
            }

            Builder config = new Builder();
            configure(config);
            ServiceCollection services = new ServiceCollection();
            services.AddLogging(logging =>
            {
                logging.AddConsole();
                logging.SetMinimumLevel(LogLevel.Debug);
            });

            services.AddXtSockProducerServices(config);
            // The provider is built and cached here; it is not disposed by this class.
            serviceProvider = services.BuildServiceProvider();
            return serviceProvider.GetRequiredService<IXtsHostService>();
        }

        /// <summary>
        /// Creates an instance of the transmitter.
        /// </summary>
        /// <returns>An instance of ITransmitter.</returns>
        public static ITransmitter CreateTransmitter()
        {
            // Calling this before CreateXtsHostService dereferences a null provider.
            return serviceProvider.GetRequiredService<ITransmitter>();
        }
    }
}
