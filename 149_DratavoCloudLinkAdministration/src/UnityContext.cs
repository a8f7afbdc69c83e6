using System;
using Unity;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// An administration context over a Unity container.
    /// </summary>
    public sealed class UnityContext : IAdministrationContext
    {
        private readonly IUnityContainer _container;

        public UnityContext(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public T GetInstance<T>()
        {
            return _container.Resolve<T>();
        }
    }
}
