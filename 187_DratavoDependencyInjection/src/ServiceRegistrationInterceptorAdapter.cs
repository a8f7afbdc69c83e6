/*
 * Turns a delegate into an IServiceRegistrationInterceptor, passing it the collection given at
 * construction together with each descriptor.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    public sealed class ServiceRegistrationInterceptorAdapter : AbstractServiceCollectionInjectable, IServiceRegistrationInterceptor
    {
        public ServiceRegistrationInterceptorAdapter(IServiceCollection services, Func<IServiceCollection, ServiceDescriptor, TransformationResult<ServiceDescriptor>> implementation)
            : base(services)
        {
            _implementation = implementation ?? throw new ArgumentNullException(nameof(implementation));
        }

        public TransformationResult<ServiceDescriptor> ServiceRegistration(ServiceDescriptor descriptor)
        {
            // The returned status decides the rest of the chain: Stop or Cancel halts later steps,
            // and Cancel makes the collection drop the descriptor.
            return _implementation(Services, descriptor);
        }

        private readonly Func<IServiceCollection, ServiceDescriptor, TransformationResult<ServiceDescriptor>> _implementation;
    }
}
