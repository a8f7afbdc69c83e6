/*
 * Keeps, per abstraction type, a map from name to implementation type and registers one singleton
 * INamedDependencyProvider for that abstraction the first time a name is added. The provider holds
 * the same dictionary, so names added later are visible to it; it resolves a name by looking up
 * the implementation type and asking the service provider for it.
 */
#region Using

using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;

#endregion

namespace Dratavo.DependencyInjection
{
    internal sealed class NamedDependencyServiceCollectionPlugin : AbstractServiceCollectionInjectable, IServiceCollectionPlugin
    {
        public NamedDependencyServiceCollectionPlugin(IServiceCollection services)
            : base(services)
        {
        }


        public void Add<TAbstraction, TImplementation>(string name, Action<IServiceCollection> registration)
            where TImplementation : TAbstraction
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(nameof(name));

            if (registration == null) throw new ArgumentNullException(nameof(registration));

            // The implementation is registered before the map changes, so a throwing registration
            // leaves no name behind.
            registration(Services);

            if (!_nameTypeMaps.TryGetValue(typeof(TAbstraction), out var nameTypeMap))
            {
                nameTypeMap = new Dictionary<string, Type> { [name] = typeof(TImplementation) };
                _nameTypeMaps.Add(typeof(TAbstraction), nameTypeMap);

                // Runs only once per abstraction; the lambda captures nameTypeMap by reference, so
                // later names reach the same provider.
                Services.AddSingleton(sp => (INamedDependencyProvider<TAbstraction>)new NamedDependencyProvider<TAbstraction>(sp, nameTypeMap));
            }

            // A repeated name overwrites the earlier implementation type; for a new abstraction
            // this rewrites the entry just created.
            nameTypeMap[name] = typeof(TImplementation);
        }

        private sealed class NamedDependencyProvider<T> : INamedDependencyProvider<T>
        {
            private readonly IServiceProvider _serviceProvider;
            private readonly Dictionary<string, Type> _nameTypeMap;

            public NamedDependencyProvider(IServiceProvider serviceProvider, Dictionary<string, Type> nameTypeMap)
            {
                _serviceProvider = serviceProvider;
                _nameTypeMap = nameTypeMap;
            }

            public T Get(string name)
            {
                // An unknown name throws KeyNotFoundException from the dictionary indexer.
                return (T)_serviceProvider.GetRequiredService(_nameTypeMap[name]);
            }

            public IEnumerable<T> GetAll()
            {
                // Lazily resolves each implementation in the map's enumeration order when the
                // sequence is iterated.
                foreach (var type in _nameTypeMap.Values) yield return (T)_serviceProvider.GetRequiredService(type);
            }
        }

        private readonly Dictionary<Type, Dictionary<string, Type>> _nameTypeMaps = new Dictionary<Type, Dictionary<string, Type>>();
    }
}
