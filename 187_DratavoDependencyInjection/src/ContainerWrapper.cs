/*
 * Forwards every registration call to the wrapped IServiceCollection through the
 * Microsoft.Extensions.DependencyInjection extension methods, and resolves services from whatever
 * IServiceProvider is passed into each resolution call, holding no provider of its own. Named
 * registrations go through ServiceCollectionExtensions, so they only work when the wrapped
 * collection is plugin-aware and has named dependency support installed. HostType is fixed when
 * the wrapper is constructed.
 */
#region Using

using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;

// ReSharper disable StringLiteralTypo

#endregion

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     An implementation of <see cref="Abstractions.IContainerWrapper" /> for Microsoft IoC Container.
    /// </summary>
    public class ContainerWrapper : IContainerWrapper
    {
        public ContainerWrapper(IServiceCollection serviceCollection)
        {
            _serviceCollection = serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection));
            // Without an explicit host type the wrapper reports Client.
            HostType = ApplicationHostType.Client;
        }

        public ContainerWrapper(IServiceCollection serviceCollection, ApplicationHostType hostType)
        {
            _serviceCollection = serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection));
            HostType = hostType;
        }

        public void AddSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            _serviceCollection.AddSingleton<TService, TImplementation>();
        }

        public void AddSingleton<TService>() where TService : class
        {
            _serviceCollection.AddSingleton<TService>();
        }

        public void AddSingleton(Type serviceType, Type implementationType)
        {
            _serviceCollection.AddSingleton(serviceType, implementationType);
        }

        public void AddSingleton(Type serviceType)
        {
            _serviceCollection.AddSingleton(serviceType);
        }

        public void AddTransient(Type serviceType)
        {
            _serviceCollection.AddTransient(serviceType);
        }

        public void AddTransient(Type serviceType, Type implementationType)
        {
            _serviceCollection.AddTransient(serviceType, implementationType);
        }

        public void AddTransient<TService>() where TService : class
        {
            // The non-generic overload registers TService as both the service and the
            // implementation type.
            _serviceCollection.AddTransient(typeof(TService));
        }

        public void AddTransient<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            _serviceCollection.AddTransient<TService, TImplementation>();
        }

        public void AddTransient<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
        {
            // The factory returns TService, a reference type, so it converts to the Func returning
            // object that the non-generic overload expects.
            _serviceCollection.AddTransient(typeof(TService), implementationFactory);
        }

        public void AddTransient<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
        {
            // Registered under TService while the factory produces TImplementation; resolving
            // TService therefore runs this factory.
            _serviceCollection.AddTransient(typeof(TService), implementationFactory);
        }

        public void AddNamedSingleton<TService, TImplementation>(string name)
            where TService : class
            where TImplementation : class, TService
        {
            // Throws InvalidOperationException when the collection is not plugin-aware or lacks
            // the named dependency plugin, and ArgumentException for a blank name.
            _serviceCollection.AddNamedSingleton<TService, TImplementation>(name);
        }

        public void AddNamedTransient<TService, TImplementation>(string name)
            where TService : class
            where TImplementation : class, TService
        {
            _serviceCollection.AddNamedTransient<TService, TImplementation>(name);
        }

        public void AddNamedSingleton<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
        {
            _serviceCollection.AddNamedSingleton<TService, TImplementation>(name, implementationFactory);
        }

        public void AddNamedTransient<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
        {
            _serviceCollection.AddNamedTransient<TService, TImplementation>(name, implementationFactory);
        }

        public void AddSingleton<TService>(TService implementationInstance) where TService : class
        {
            // The instance is registered under the compile-time TService, not its runtime type.
            _serviceCollection.AddSingleton(implementationInstance);
        }

        public void AddSingleton(Type serviceType, object implementationInstance)
        {
            _serviceCollection.AddSingleton(serviceType, implementationInstance);
        }

        public void AddSingleton<TService>(Func<IServiceProvider, TService> implementationFactory) where TService : class
        {
            _serviceCollection.AddSingleton(typeof(TService), implementationFactory);
        }

        public void AddSingleton<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
        {
            // Resolving TService invokes the factory once and keeps the result as the singleton.
            _serviceCollection.AddSingleton(typeof(TService), implementationFactory);
        }

        public ApplicationHostType HostType { get; }

        public T GetService<T>(IServiceProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            // For a reference T an unregistered service comes back as null rather than throwing.
            return (T)provider.GetService(typeof(T));
        }

        public object GetRequiredService(IServiceProvider provider, Type serviceType)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            // A provider implementing ISupportRequiredService raises its own error; other
            // providers fall back to the null check below.
            if (provider is ISupportRequiredService overload) return overload.GetRequiredService(serviceType);

            return provider.GetService(serviceType) ?? throw new InvalidOperationException("There is no service of type " + serviceType.FullName);
        }

        public T GetRequiredService<T>(IServiceProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // The library extension throws InvalidOperationException when nothing is registered
            // for T.
            return (T)provider.GetRequiredService(typeof(T));
        }

        public IEnumerable<T> GetServices<T>(IServiceProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // Asking for IEnumerable<T> returns every registration for T, and an empty sequence
            // when there are none.
            return provider.GetRequiredService<IEnumerable<T>>();
        }

        public IEnumerable<object> GetServices(IServiceProvider provider, Type serviceType)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            // Builds the closed enumerable type at run time, e.g. typeof(IFoo) gives
            // IEnumerable<IFoo>; the cast to IEnumerable<object> below relies on covariance, which
            // holds for reference service types.
            var collectionType = typeof(IEnumerable<>).MakeGenericType(serviceType);

            return (IEnumerable<object>)provider.GetRequiredService(collectionType);
        }


        /// <summary>
        /// Target of every Add call; set once in either constructor and never null.
        /// </summary>
        private readonly IServiceCollection _serviceCollection;
    }
}
