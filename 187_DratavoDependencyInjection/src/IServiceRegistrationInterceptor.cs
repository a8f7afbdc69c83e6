using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Sees every service descriptor added to the collection and may replace it, stop the chain or cancel it.
    /// </summary>
    public interface IServiceRegistrationInterceptor
    {
        TransformationResult<ServiceDescriptor> ServiceRegistration(ServiceDescriptor descriptor);
    }
}
