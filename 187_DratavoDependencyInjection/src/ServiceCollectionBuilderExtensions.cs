using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Exposes extension methods for <see cref="IServiceCollectionBuilder" /> collections.
    /// </summary>
    public static class ServiceCollectionBuilderExtensions
    {
        /// <summary>
        ///     Adds the specified <see cref="Func{IServiceCollection, ServiceDescriptor, TransformationResult}" /> as a
        ///     <see cref="IServiceRegistrationInterceptor" /> to the builder.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="serviceRegistration">The service registration function.</param>
        /// <returns>The <paramref name="builder" />.</returns>
        public static IServiceCollectionBuilder AddServiceRegistrationInterceptor(
            this IServiceCollectionBuilder builder,
            Func<IServiceCollection, ServiceDescriptor, TransformationResult<ServiceDescriptor>> serviceRegistration)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            // The adapter is created per collection, so the function gets the collection it is
            // intercepting.
            return builder.AddRegistrationInterceptor(services => new ServiceRegistrationInterceptorAdapter(services, serviceRegistration));
        }


        /// <summary>
        ///     Adds a <see cref="IServiceRegistrationInterceptor" /> that prevents registration of services types that were already
        ///     registered.
        /// </summary>
        /// <param name="builder"></param>
        /// <returns>The <paramref name="builder" />.</returns>
        public static IServiceCollectionBuilder AddUniqueRegistrationConstraint(this IServiceCollectionBuilder builder)
        {
            // Uniqueness is judged by service type alone, so a second implementation for the same
            // type is rejected, not appended.
            return builder.AddServiceRegistrationInterceptor((services, descriptor) =>
            {
                if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
                if (services == null) throw new ArgumentNullException(nameof(services));

                var type = descriptor.ServiceType;

                // A collection that tracks registrations answers directly; otherwise every
                // existing descriptor is enumerated and compared.
                if (services is IRegistrationAwareServiceCollection sc)
                {
                    if (sc.IsTypeRegistered(type))
                        throw new InvalidOperationException(string.Format(DependencyInjectionResources.ServiceAlreadyRegisteredFormat, type));
                }
                else
                {
                    // On AbstractServiceCollection, enumeration returns descriptors rebuilt from
                    // registered types, so this compares only those types.
                    if (services.Any(sd => sd.ServiceType == type)) throw new InvalidOperationException(string.Format(DependencyInjectionResources.ServiceAlreadyRegisteredFormat, type));
                }

                // Returning Continue lets later interceptors still see and change the descriptor.
                return new TransformationResult<ServiceDescriptor>(descriptor);
            });
        }

        /// <summary>
        ///     Enables named dependencies support.
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static IServiceCollectionBuilder AddNamedDependenciesSupport(this IServiceCollectionBuilder builder)
        {
            return builder.AddPlugin(services => new NamedDependencyServiceCollectionPlugin(services));
        }
    }
}
