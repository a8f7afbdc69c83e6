using System;

using Unity;

//NOTE: this file must be UTF8 encoded without BOM/signature

namespace Dratavo.DependencyInjection.Unity
{
    /// <summary>
    /// Unity service container factory.
    /// </summary>
    public static class UnityServiceCollectionFactory
    {
        /// <summary>
        /// Creates a new service container builder instance.
        /// </summary>
        /// <returns>new service container builder instance.</returns>
        public static IServiceCollectionBuilder CreateBuilder()
            => CreateBuilder(() => new UnityContainer());

        /// <summary>
        /// Creates a new service container builder instance.
        /// </summary>
        /// <param name="containerSupplier">supplier delegate that creates a new Unity container.</param>
        /// <returns>new service container builder instance.</returns>
        public static IServiceCollectionBuilder CreateBuilder(Func<IUnityContainer> containerSupplier)
            => new UnityServiceCollectionBuilder(containerSupplier);
    }
}
