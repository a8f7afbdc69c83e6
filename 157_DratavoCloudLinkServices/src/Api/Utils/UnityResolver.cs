/*
 * Adapts a Unity container to Web API's dependency resolver, with each scope being a child
 * container. Resolution failures for types in the System.Web.Http and System.Net.Http namespaces
 * are swallowed and give null or an empty list, so Web API can fall back to its built-in services
 * for types that were never registered. Other failures are re-thrown.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Http.Dependencies;

namespace Dratavo.CloudLink.Services.Api.Utils
{
    public class UnityResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Matched by prefix, so types in System.Web.Http.Controllers are covered as well.
        /// </summary>
        private readonly string[] _ignoreResolutionFailuresFor = new[] { "System.Web.Http", "System.Net.Http" };

        public UnityResolver(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        [DebuggerNonUserCode]
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            try
            {
                return _container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // A type with no namespace is never covered by the prefixes.
                if (serviceType.Namespace == null || !_ignoreResolutionFailuresFor.Any(i => serviceType.Namespace.StartsWith(i)))
                {
                    throw;
                }

                return null;
            }
        }

        [DebuggerNonUserCode]
        public IEnumerable<object> GetServices(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            try
            {
                return _container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                if (serviceType.Namespace == null || !_ignoreResolutionFailuresFor.Any(i => serviceType.Namespace.StartsWith(i)))
                {
                    throw;
                }

                return new List<object>();
            }
        }

        /// <summary>
        /// The child container inherits the parent's registrations, and disposing the returned
        /// scope disposes only that child.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            var child = _container.CreateChildContainer();

            return new UnityResolver(child);
        }

        public void Dispose()
        {
            // Disposes whichever container this resolver wraps: the root for the top-level
            // resolver, or the child for a scope.
            _container.Dispose();
        }
    }
}
