/*
 * Exposes a Unity container as an IServiceProvider. Each request is passed straight to Resolve, so
 * failures surface however Resolve reports them.
 */
using System;

using Unity;

//NOTE: this file must be UTF8 encoded without BOM/signature

namespace Dratavo.DependencyInjection.Unity
{
    internal sealed class UnityServiceProvider : IServiceProvider
    {
        private readonly IUnityContainer _container;

        public UnityServiceProvider(IUnityContainer container)
        {
            this._container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object? GetService(Type serviceType)
            => this._container.Resolve(serviceType);
    }
}
