using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Defines methods for building object implementing <see cref="IServiceCollectionImplementation" />.
    /// </summary>
    public interface IServiceCollectionBuilder
    {
        /// <summary>
        ///     Adds the specified factory function of <see cref="IServiceCollectionPlugin" />s.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="plugin"></param>
        /// <returns>The builder.</returns>
        IServiceCollectionBuilder AddPlugin<T>(Func<IServiceCollection, T> plugin) where T : IServiceCollectionPlugin;

        /// <summary>
        ///     Adds the specified factory function of <see cref="IServiceRegistrationInterceptor" />s.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="interceptor"></param>
        /// <returns>The builder.</returns>
        IServiceCollectionBuilder AddRegistrationInterceptor<T>(Func<IServiceCollection, T> interceptor) where T : IServiceRegistrationInterceptor;

        /// <summary>
        ///     Builds the <see cref="IServiceCollectionImplementation" /> instances.
        /// </summary>
        /// <returns></returns>
        IServiceCollectionImplementation Build();
    }
}
