namespace Dratavo.HelpDesk.Framework.SelfHost.Unity
{
    using System.Collections.Generic;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;

    using global::Unity;

    /// <summary>
    /// Filter provider that returns the attribute filters, the configured global filters and the
    /// injectable filters registered in the container.
    /// </summary>
    public class UnityFilterProvider : ActionDescriptorFilterProvider, IFilterProvider
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UnityFilterProvider"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public UnityFilterProvider(IUnityContainer container)
        {
            Container = container;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The container is read on every filter lookup, so replacing it takes effect on the next
        /// request.
        /// </summary>
        public IUnityContainer Container { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an enumeration of filters. This will call the base type 
        /// to get any action filters attributes, then add the configured filters
        /// and the injectable filters registered with the container.
        /// </summary>
        /// <param name="configuration">The http configuration.</param>
        /// <param name="actionDescriptor">The action descriptor.</param>
        /// <returns>the filters for the action</returns>
        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            // Attribute filters come first; Web API still orders the result by filter scope.
            foreach (var filter in base.GetFilters(configuration, actionDescriptor))
            {
                yield return filter;
            }

            // Pick up any filters defined in web api config
            foreach (FilterInfo filter in configuration.Filters)
            {
                yield return filter;
            }

            // Filters are resolved on every call, so their lifetime follows their container
            // registration.
            foreach (IInjectableActionFilter filter in Container.ResolveAll<IInjectableActionFilter>())
            {
                yield return new FilterInfo(filter, filter.FilterScope);
            }

            foreach (IInjectableAuthorizationFilter filter in Container.ResolveAll<IInjectableAuthorizationFilter>())
            {
                yield return new FilterInfo(filter, filter.FilterScope);
            }
        }

        #endregion
    }
}
