/*
 * Produces service collections that each take their container from a caller-supplied delegate,
 * along with the plugins and interceptors collected by the base builder.
 */
using System;

using Unity;

//NOTE: this file must be UTF8 encoded without BOM/signature

namespace Dratavo.DependencyInjection.Unity
{
    internal sealed class UnityServiceCollectionBuilder : AbstractServiceCollectionBuilder
    {
        private readonly Func<IUnityContainer> _containerSuppler;

        public UnityServiceCollectionBuilder(Func<IUnityContainer> containerSuppler)
        {
            this._containerSuppler = containerSuppler ?? throw new ArgumentNullException(nameof(containerSuppler));
        }

        /// <summary>
        /// The supplier runs on every Build call; if it returns the same container each time, the
        /// collections share registrations.
        /// </summary>
        public override IServiceCollectionImplementation Build()
            => new UnityServiceCollection(this.Plugins, this.Interceptors, this._containerSuppler.Invoke());
    }
}
