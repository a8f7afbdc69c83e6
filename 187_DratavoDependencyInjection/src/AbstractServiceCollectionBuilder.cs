/*
 * Collects plugin and interceptor factories in the order they are added and exposes them to
 * subclasses through Plugins and Interceptors, whose element types match the constructor
 * parameters of AbstractServiceCollection; each concrete builder supplies Build.
 */
#region Using

using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

#endregion

namespace Dratavo.DependencyInjection
{
    public abstract class AbstractServiceCollectionBuilder : IServiceCollectionBuilder
    {
        private readonly List<Func<IServiceCollection, IServiceCollectionPlugin>> _plugins = new List<Func<IServiceCollection, IServiceCollectionPlugin>>();
        private readonly List<Func<IServiceCollection, IServiceRegistrationInterceptor>> _interceptors = new List<Func<IServiceCollection, IServiceRegistrationInterceptor>>();

        public abstract IServiceCollectionImplementation Build();

        protected IEnumerable<Func<IServiceCollection, IServiceCollectionPlugin>> Plugins => _plugins;
        protected IEnumerable<Func<IServiceCollection, IServiceRegistrationInterceptor>> Interceptors => _interceptors;

        public IServiceCollectionBuilder AddPlugin<T>(Func<IServiceCollection, T> plugin)
            where T : IServiceCollectionPlugin
        {
            if (plugin == null) throw new ArgumentNullException(nameof(plugin));

            // The lambda turns a factory returning T into one returning the plugin interface,
            // because delegate variance alone does not cover every T (a struct T would need
            // boxing).
            _plugins.Add(services => plugin(services));
            // Returning the same builder lets calls be chained before Build.
            return this;
        }

        public IServiceCollectionBuilder AddRegistrationInterceptor<T>(Func<IServiceCollection, T> interceptor)
            where T : IServiceRegistrationInterceptor
        {
            if (interceptor == null) throw new ArgumentNullException(nameof(interceptor));

            // Same adaptation as for plugins, so each interceptor factory fits the list's element
            // type.
            _interceptors.Add(services => interceptor(services));
            return this;
        }
    }
}
