#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable StringLiteralTypo

#endregion

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Serves as a base for service collection implementations, provides plugins and interceptors support.
    /// </summary>
    /// <remarks>
    ///     Concrete implementations may chose to implement a number of optional interfaces that provided a consistent
    ///     and uniform plugins and interceptors support across different IoC providers. These interfaces are:
    ///     - <see cref="IPluginsAwareServiceCollection" /> - indicates that the collection supports plugins and can be extended
    ///     via plugins;
    ///     - <see cref="IRegistrationAwareServiceCollection" /> - indicates that it is possible to query the collection for the
    ///     history/list of registrations;
    /// </remarks>
    public abstract class AbstractServiceCollection
        : AbstractRestrictedList<ServiceDescriptor>, IServiceCollectionImplementation, IPluginsAwareServiceCollection
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AbstractServiceCollection" /> class.
        /// </summary>
        /// <param name="plugins">The plugins.</param>
        /// <param name="interceptors">The interceptors.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     plugins
        ///     or
        ///     interceptors
        /// </exception>
        protected AbstractServiceCollection(
            IEnumerable<Func<IServiceCollection, IServiceCollectionPlugin>> plugins,
            IEnumerable<Func<IServiceCollection, IServiceRegistrationInterceptor>> interceptors)
        {
            // Both sequences are required but may be empty; an empty interceptor list means Add
            // passes descriptors straight through.
            if (plugins == null) throw new ArgumentNullException(nameof(plugins));
            if (interceptors == null) throw new ArgumentNullException(nameof(interceptors));

            // install plugins
            foreach (var initializationFunc in plugins)
            {
                // Each factory receives this half-built collection, so a plugin must not register
                // services from its factory before the subclass constructor has run.
                var plugin = initializationFunc(this);
                // Plugins are keyed by their runtime type, so adding two plugins of the same type
                // makes Dictionary.Add throw during construction.
                _plugins.Add(plugin.GetType(), plugin);
            }

            // install interceptors
            foreach (var initializationFunc in interceptors)
            {
                var interceptor = initializationFunc(this);
                // Interceptors run in the order they were supplied; a Stop or Cancel from an
                // earlier one skips all later ones.
                _serviceRegistrationTransformations.AddTransformation(sd => interceptor.ServiceRegistration(sd));
            }
        }

        /// <summary>
        ///     Adds the service descriptor to the collection.
        /// </summary>
        /// <param name="serviceDescriptor">The service descriptor.</param>
        /// <exception cref="System.ArgumentNullException">serviceDescriptor</exception>
        public override void Add(ServiceDescriptor serviceDescriptor)
        {
            if (serviceDescriptor == null) throw new ArgumentNullException(nameof(serviceDescriptor));

            // Interceptors may replace the descriptor, so the checks below apply to the
            // transformed result, not the caller's original.
            var tr = _serviceRegistrationTransformations.Transform(serviceDescriptor);
            // A cancelled registration is dropped silently, with no exception and nothing stored.
            if (tr.Status == TransformationStatus.Cancel) return;

            serviceDescriptor = tr.Instance;
            // An interceptor that continues but returns a null instance is treated as a broken
            // chain, not as a cancel.
            if (serviceDescriptor == null) throw new InvalidOperationException(nameof(serviceDescriptor));

            if (serviceDescriptor.ServiceType == null) throw new InvalidOperationException(nameof(serviceDescriptor.ServiceType));

            AddServiceDescriptor(serviceDescriptor);
        }

        /// <summary>
        ///     Builds the <see cref="IServiceProvider" /> for collection's service descriptors.
        /// </summary>
        /// <returns></returns>
        public abstract IServiceProvider BuildServiceProvider();

        /// <summary>
        ///     Yields the types of the service providers registered with the collection.
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<Type> GetRegisteredTypes();

        /// <summary>
        ///     Provides implementation for adding particular descriptor to the ancestor's collection.
        /// </summary>
        /// <param name="serviceDescriptor">The service descriptor.</param>
        protected abstract void AddServiceDescriptor(ServiceDescriptor serviceDescriptor);

        /// <summary>
        ///     Finds any instance of the particular plugin installed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T FindPlugin<T>() where T : IServiceCollectionPlugin
        {
            // Lookup is by exact type: a plugin stored under a derived type is not found when
            // asking for its base type, and a missing plugin yields null.
            return (T)(_plugins.TryGetValue(typeof(T), out var plugin) ? plugin : null);
        }

        /// <summary>
        ///     Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public override IEnumerator<ServiceDescriptor> GetEnumerator()
        {
            // Enumeration rebuilds descriptors from the registered types only, each shown as
            // scoped, so lifetime and implementation details are not what was originally added.
            return GetRegisteredTypes().Select(t => new ServiceDescriptor(t, t, ServiceLifetime.Scoped)).GetEnumerator();
        }

        private readonly TransformationSequence<ServiceDescriptor> _serviceRegistrationTransformations = new TransformationSequence<ServiceDescriptor>();
        private readonly Dictionary<Type, IServiceCollectionPlugin> _plugins = new Dictionary<Type, IServiceCollectionPlugin>();
    }
}
