/*
 * Maps Microsoft-style service descriptors onto a Unity container. Each descriptor that reaches
 * AddServiceDescriptor is sorted by what it carries: a ready instance, an implementation type, or
 * a factory. ProcessLifeTime then runs the transient or singleton registration for it. The
 * collection and every provider built from it share the one injected container, so a provider
 * resolves whatever the container holds when it is asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.DependencyInjection;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

//NOTE: this file must be UTF8 encoded without BOM/signature

namespace Dratavo.DependencyInjection.Unity
{
    internal sealed class UnityServiceCollection : AbstractServiceCollection, IRegistrationAwareServiceCollection
    {
        private readonly IUnityContainer _container;

        public UnityServiceCollection
        (
            IEnumerable<Func<IServiceCollection, IServiceCollectionPlugin>> plugins,
            IEnumerable<Func<IServiceCollection, IServiceRegistrationInterceptor>> interceptors,
            IUnityContainer container
        )
            : base(plugins, interceptors)
        {
            this._container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public bool IsTypeRegistered(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Asks the container directly, so registrations made on the container outside this
            // collection also count.
            return this._container.IsRegistered(type);
        }

        public override IServiceProvider BuildServiceProvider()
            => new UnityServiceProvider(this._container);

        /// <summary>
        /// Read afresh from the container on each call, rather than from a list kept by this
        /// collection.
        /// </summary>
        protected override IEnumerable<Type> GetRegisteredTypes()
            => this._container.Registrations.Select(r => r.RegisteredType);

        protected override void AddServiceDescriptor(ServiceDescriptor serviceDescriptor)
        {
            // NOTE: instance implementation always is a singleton
            if (serviceDescriptor.ImplementationInstance != null)
            {
                // A ready instance can only be a singleton: Transient throws here, and Scoped
                // throws inside ProcessLifeTime, both before anything is registered.
                ProcessLifeTime(serviceDescriptor.Lifetime,
                    () => { throw new InvalidOperationException("Transient"); },
                    () => this._container.RegisterInstance(serviceDescriptor.ServiceType, serviceDescriptor.ImplementationInstance));

                return;
            }

            if (serviceDescriptor.ImplementationType != null)
            {
                // Transient uses Unity's default registration, which builds a new object per
                // resolve; Singleton keeps one object per container through
                // ContainerControlledLifetimeManager.
                ProcessLifeTime(serviceDescriptor.Lifetime,
                    () => this._container.RegisterType(serviceDescriptor.ServiceType, serviceDescriptor.ImplementationType),
                    () => this._container.RegisterType(serviceDescriptor.ServiceType, serviceDescriptor.ImplementationType, new ContainerControlledLifetimeManager()));

                return;
            }

            if (serviceDescriptor.ImplementationFactory != null)
            {
                ProcessLifeTime(serviceDescriptor.Lifetime,
                    () => RegisterFactory(serviceDescriptor, new TransientLifetimeManager()),
                    () => RegisterFactory(serviceDescriptor, new ContainerControlledLifetimeManager()));

                return;
            }

            // Reached only when the descriptor has no instance, type or factory, so nothing is
            // registered.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Runs exactly one of the two actions. Scoped and any undefined enum value throw instead,
        /// so an unsupported lifetime never leaves a partial registration.
        /// </summary>
        private static void ProcessLifeTime(ServiceLifetime lifetime, Action transientAction, Action singletonAction)
        {
            switch (lifetime)
            {
                case ServiceLifetime.Transient: transientAction.Invoke(); break;
                case ServiceLifetime.Singleton: singletonAction.Invoke(); break;
                case ServiceLifetime.Scoped: throw new InvalidOperationException(
                    $"Lifetime '{ServiceLifetime.Scoped}' is not supported."); // NOTE: current implementation does not support scoped lifetime
                default: throw new ArgumentOutOfRangeException($"{nameof(lifetime)}: '{lifetime}'");
            }
        }

        private void RegisterFactory(ServiceDescriptor serviceDescriptor, ITypeLifetimeManager lifetimeManager)
        {
            #pragma warning disable CS8603 // 'serviceDescriptor.ImplementationFactory!(...)' may be null.
            // Unity passes in the container that is resolving, and the factory receives a new
            // provider over it, so its own dependencies come from that container.
            this._container.RegisterType(serviceDescriptor.ServiceType,
                lifetimeManager,
                new InjectionFactory(container => serviceDescriptor.ImplementationFactory(new UnityServiceProvider(container))));
            #pragma warning restore CS8603
        }
    }
}
