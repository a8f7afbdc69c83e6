#region Using

using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

#endregion

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Defines Microsoft IoC <see cref="IServiceCollection" /> extensions methods.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        ///     Registers a dependency mapping a <paramref name="name" /> to the <typeparamref name="TImplementation" /> as a
        ///     transient dependency with respect to
        ///     the <typeparamref name="TAbstraction" />.
        /// </summary>
        /// <typeparam name="TAbstraction">The abstraction.</typeparam>
        /// <typeparam name="TImplementation">The implementation.</typeparam>
        /// <param name="services">The services.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IServiceCollection TryAddNamedTransient<TAbstraction, TImplementation>(this IServiceCollection services, string name)
            where TImplementation : class, TAbstraction
        {
            // TryAddTransient skips the implementation if it is already registered, but the name
            // is still mapped to it.
            return AddNamedDependency<TAbstraction, TImplementation>(services, name, s => { s.TryAddTransient<TImplementation>(); });
        }

        /// <summary>
        ///     Registers a dependency mapping a <paramref name="name" /> to the <typeparamref name="TImplementation" /> as a
        ///     transient dependency with respect to
        ///     the <typeparamref name="TAbstraction" />.
        /// </summary>
        /// <typeparam name="TAbstraction">The abstraction.</typeparam>
        /// <typeparam name="TImplementation">The implementation.</typeparam>
        /// <param name="services">The services.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IServiceCollection AddNamedTransient<TAbstraction, TImplementation>(this IServiceCollection services, string name)
            where TImplementation : class, TAbstraction
        {
            return AddNamedDependency<TAbstraction, TImplementation>(services, name, s => { s.AddTransient<TImplementation>(); });
        }

        /// <summary>
        ///     Registers a dependency mapping a <paramref name="name" /> to the <typeparamref name="TImplementation" /> as a
        ///     singleton dependency with respect to
        ///     the <typeparamref name="TAbstraction" />.
        /// </summary>
        /// <typeparam name="TAbstraction">The abstraction.</typeparam>
        /// <typeparam name="TImplementation">The implementation.</typeparam>
        /// <param name="services">The services.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IServiceCollection AddNamedSingleton<TAbstraction, TImplementation>(this IServiceCollection services, string name)
            where TImplementation : class, TAbstraction
        {
            return AddNamedDependency<TAbstraction, TImplementation>(services, name, s => { s.AddSingleton<TImplementation>(); });
        }

        /// <summary>
        ///     Registers a dependency mapping a <paramref name="name" /> to the <typeparamref name="TImplementation" /> as a
        ///     transient dependency with respect to
        ///     the <typeparamref name="TAbstraction" /> using the <paramref name="factory" />.
        /// </summary>
        /// <typeparam name="TAbstraction">The abstraction.</typeparam>
        /// <typeparam name="TImplementation">The implementation.</typeparam>
        /// <param name="services">The services.</param>
        /// <param name="name">The name.</param>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public static IServiceCollection AddNamedTransient<TAbstraction, TImplementation>(this IServiceCollection services, string name, Func<IServiceProvider, TImplementation> factory)
            where TImplementation : class, TAbstraction
        {
            // The factory's implementation type is registered, and the name is what maps it to
            // TAbstraction.
            return AddNamedDependency<TAbstraction, TImplementation>(services, name, s => { s.AddTransient(factory); });
        }

        /// <summary>
        ///     Registers a dependency mapping a <paramref name="name" /> to the <typeparamref name="TImplementation" /> as a
        ///     singleton dependency with respect to
        ///     the <typeparamref name="TAbstraction" /> using the <paramref name="factory" />.
        /// </summary>
        /// <typeparam name="TAbstraction">The abstraction.</typeparam>
        /// <typeparam name="TImplementation">The implementation.</typeparam>
        /// <param name="services">The services.</param>
        /// <param name="name">The name.</param>
        /// <param name="factory">The factory.</param>
        /// <returns></returns>
        public static IServiceCollection AddNamedSingleton<TAbstraction, TImplementation>(this IServiceCollection services, string name, Func<IServiceProvider, TImplementation> factory)
            where TImplementation : class, TAbstraction
        {
            return AddNamedDependency<TAbstraction, TImplementation>(services, name, s => { s.AddSingleton(factory); });
        }

        /// <summary>
        /// All named registrations go through this one check sequence, so each overload has the
        /// same preconditions.
        /// </summary>
        private static IServiceCollection AddNamedDependency<TAbstraction, TImplementation>(this IServiceCollection services, string name, Action<IServiceCollection> registration)
            where TImplementation : class, TAbstraction
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            // Null, empty and whitespace-only names are rejected; the plugin repeats this check
            // for direct callers.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException(nameof(name));

            // A plain IServiceCollection cannot hold named dependencies, because the name maps
            // live in a plugin of the collection.
            if (!(services is IPluginsAwareServiceCollection pluginsAware)) throw new InvalidOperationException($"The collection does not implement '{typeof(IPluginsAwareServiceCollection)}' interface.");

            var plugin = pluginsAware.FindPlugin<NamedDependencyServiceCollectionPlugin>();
            // The plugin exists only after AddNamedDependenciesSupport was called on the builder
            // before Build.
            if (plugin == null) throw new InvalidOperationException("Named dependencies support is not enabled.");

            // Each call both registers the implementation through the callback and maps the name
            // to it.
            plugin.Add<TAbstraction, TImplementation>(name, registration);

            return services;
        }
    }
}
