namespace Dratavo.HelpDesk.Framework.SelfHost.Unity
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;

    using log4net;

    using global::Unity;

    using Dratavo.HelpDesk.Framework.Core;

    using System.Web.Http.Dependencies;

    /// <summary>
    /// the unity dependency resolver
    /// The Webapi framework provide a mechanism to plugin the ioc containers. This class
    /// is implementing  the <see cref="IDependencyResolver"/> interface and can be assigned
    /// to the Webapi to resolve all the dependencies.
    /// </summary>
    public sealed class UnityDependencyResolver : IDependencyResolver
    {
        #region fields
        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UnityDependencyResolver));
        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container"> Unity container instance to be injected.  We can get a child container from this
        /// instance for each request</param>
        /// <exception cref="ArgumentNullException">container parameter is null</exception>
        public UnityDependencyResolver(IUnityContainer container)
        {
            // A null container fails here rather than on the first resolve.
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            Container = container;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        private IUnityContainer Container { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a single service
        /// </summary>
        /// <param name="serviceType">the service type to be resolved</param>
        /// <returns>a fully initialized object of type specified in the input argument if the dependencies are resolved. 
        /// null value otherwise.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Dratavo.HelpDesk.Framework.Core.LogExtensions.Verbose(log4net.Core.ILoggerWrapper,System.String,System.Exception)", Justification = "String is not shown to end user")]
        public object GetService(Type serviceType)
        {
            try
            {
                return Container.Resolve(serviceType);
            }
            catch (ResolutionFailedException resolutionFailedException)
            {
                // Security failures are rethrown, not turned into null, so they are not mistaken
                // for a missing registration. InnerException is taken to be non-null here.
                if (resolutionFailedException.InnerException.GetType() == typeof(SecurityException))
                {
                    throw new SecurityException("Resolution failed due to security error.", resolutionFailedException.InnerException);
                }

                // Failures for Dratavo types are logged as errors; others are logged at Debug
                // because Web API routinely asks for services that are not registered.
                if (ResolutionOfDratavoTypeFailed(resolutionFailedException))
                {
                    Log.Error(resolutionFailedException.Message, resolutionFailedException);
                }
                else
                {
                    // The null check only keeps this message from failing; it does not affect the
                    // resolve.
                    Log.DebugFormat("Unable to resolve dependency: {0}", (serviceType ?? typeof(object)).FullName);
                }

                Log.Verbose("Dependency resolution exception: ", resolutionFailedException);

                // Returning null tells Web API to fall back to its default service.
                return null;
            }
        }

        /// <summary>
        /// Get a collection of services. This is used when there are multiple instanse of the same 
        /// serive type registed with the container.
        /// </summary>
        /// <param name="serviceType">the service type to be resolved</param>
        /// <returns>collection of instances</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Dratavo.HelpDesk.Framework.Core.LogExtensions.Verbose(log4net.Core.ILoggerWrapper,System.String,System.Exception)", Justification = "String is not shown to end user")]
        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                // ResolveAll returns named registrations only; a default unnamed registration is
                // not included.
                return Container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException resolutionFailedException)
            {
                if (ResolutionOfDratavoTypeFailed(resolutionFailedException))
                {
                    // Unlike GetService, only the message is logged at Error; the exception goes
                    // to the Verbose line below.
                    Log.Error(resolutionFailedException.Message);
                }
                else
                {
                    Log.DebugFormat("Unable to resolve collection dependency: {0}", (serviceType ?? typeof(object)).FullName);
                }

                Log.Verbose("Dependency resolution exception: ", resolutionFailedException);

                // An empty list rather than null, as Web API expects for a collection of services.
                return new List<object>();
            }
        }

        /// <summary>
        /// Create a child container.  This child container will be tied to the parent container.
        /// once the parent container is destorted these child containers are destroyed.
        /// </summary>
        /// <returns>an instance of the UnityDependencyResolver</returns>
        public IDependencyScope BeginScope()
        {
            // Each scope gets a child container, so instances registered in the child are disposed
            // with it and the parent's registrations stay shared.
            return new UnityDependencyResolver(Container.CreateChildContainer());
        }

        /// <summary>
        /// Dispose the IUnityContainer instance
        /// </summary>
        public void Dispose()
        {
            // A request scope disposes only its child container, while the root resolver disposes
            // the whole container.
            Container.Dispose();
        }


        /// <summary>
        /// Checks if the resolution of an HC type has failed
        /// </summary>
        /// <param name="resolutionFailedException">The exception to check</param>
        /// <returns>True if the failure is for an HC type</returns>
        private static bool ResolutionOfDratavoTypeFailed(ResolutionFailedException resolutionFailedException)
        {
            // This is a text match on the message, so any message naming a Dratavo type, even as
            // a dependency of another type, counts.
            return resolutionFailedException.Message.Contains("Dratavo.");
        }

        #endregion
    }
}
