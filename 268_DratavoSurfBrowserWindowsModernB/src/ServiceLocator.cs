namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp
{
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

    /// <summary>
    /// Service Locator
    /// </summary>
    public class ServiceLocator
    {
        /// <summary>
        /// Static, so one provider is shared across the whole AppDomain.
        /// </summary>
        private static IServiceProvider? _serviceProvider;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        /// <exception cref="ArgumentNullException">_serviceProvider</exception>
        public static IServiceProvider Instance =>
        _serviceProvider ?? throw new ArgumentNullException(nameof(_serviceProvider));

        /// <summary>
        /// Sets the service provider.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <exception cref="System.ArgumentNullException">serviceProvider</exception>
        public static void SetServiceProvider(IServiceProvider serviceProvider)
        {
            // A later call replaces the provider; services already fetched from the old one are
            // not affected.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }
    }
}
