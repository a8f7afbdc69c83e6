using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    /// Exposes a <see cref="IServiceCollection"/> instance that can be used to register services.
    /// </summary>
    public abstract class AbstractServiceCollectionInjectable
    {
        /// <summary>
        /// Initializes a new <see cref="AbstractServiceCollectionInjectable"/> with the specified <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="services">Services to use to register services.</param>
        protected AbstractServiceCollectionInjectable(IServiceCollection services)
        {
            // Rejecting null here means subclasses never see a null Services, and the get-only
            // property cannot be reassigned later, though registrations can still be added.
            Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        /// <summary>
        /// Services to use to register services.
        /// </summary>
        protected IServiceCollection Services {get;}
    }
}
