namespace Dratavo.HelpDesk.Framework.AccessControl.Filters
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;

    using log4net;

    using Newtonsoft.Json;

    using Dratavo.HelpDesk.Framework.AccessControl.Providers;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.SelfHost.Unity;

    /// <summary>
    ///     Access control filter class to be responsible for enforcing access control policies to the API methods
    /// </summary>    
    public class AccessControlFilter<T> : IInjectableAuthorizationFilter where T : class
    {
        /// <summary>
        ///     The log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AccessControlFilter<T>));

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlFilter{T}" /> class.
        /// </summary>
        /// <param name="accessControlResourceProvider">The access control resource provider.</param>
        /// <param name="securityProvider">The security provider.</param>
        public AccessControlFilter(
            IAccessControlResourceProvider<T> accessControlResourceProvider,
            ISecurityProvider<T> securityProvider)
        {
            AccessControlResourceProvider = accessControlResourceProvider;
            SecurityProvider = securityProvider;
        }

        /// <summary>
        /// Gets the filter scope. Called when the filter is cached by <see cref="T:System.Web.Http.Filters.FilterInfo" />.
        /// </summary>
        /// <value>
        /// The filter scope that indicates the place in which the filter is to be applied.
        /// </value>
        public FilterScope FilterScope
        {
            // Global scope makes this filter apply to every action, not only to those marked with
            // AccessControlAttribute.
            get { return FilterScope.Global; }
        }

        /// <summary>
        /// Gets a value indicating whether more than one instance of the attribute can be specified for a single program element.
        /// </summary>
        /// <value>
        /// true if more than one instance is allowed to be specified; otherwise, false.
        /// </value>
        public bool AllowMultiple
        {
            // Returning true lets this filter be registered more than once, for example with a
            // different resource type T.
            get { return true; }
        }

        /// <summary>
        /// Gets the access control resource provider.
        /// </summary>
        /// <value>
        /// The access control resource provider.
        /// </value>
        public IAccessControlResourceProvider<T> AccessControlResourceProvider { get; private set; }

        /// <summary>
        /// Gets the security provider.
        /// </summary>
        /// <value>
        /// The security provider.
        /// </value>
        public ISecurityProvider<T> SecurityProvider { get; private set; }

        /// <summary>
        ///     Executes an asynchronous authorization filter. This method implements the core authorization logic of this filter.
        /// </summary>
        /// <returns>
        ///     A <see cref="T:System.Threading.Tasks.Task" /> instance.
        /// </returns>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <param name="cancellationToken">
        ///     The cancellation token associated with the filter.
        /// </param>
        /// <param name="continuation">
        ///     The continuation.
        /// </param>
        public Task<HttpResponseMessage> ExecuteAuthorizationFilterAsync(
            HttpActionContext actionContext,
            CancellationToken cancellationToken,
            Func<Task<HttpResponseMessage>> continuation)
        {
            Log.TraceBegin();
            HttpResponseMessage errorResponse = null;
            Task<HttpResponseMessage> response = null;

            // When the context is null, no access check runs at all and control passes straight to
            // the continuation.
            if (actionContext != null)
            {
                // Only the first AccessControl attribute on the action, including inherited ones,
                // is checked even though the attribute allows multiples. When the action declares
                // none, FirstOrDefault yields null and VerifySecurityAccess throws
                // ArgumentNullException, so every endpoint reached by this filter must carry one.
                var accessControlAttribute = actionContext.ActionDescriptor.GetCustomAttributes<AccessControlAttribute>(true).FirstOrDefault();
                // A new ClaimsIdentity is built from the principal's identity, so the security
                // provider always receives a ClaimsIdentity whatever identity type the host
                // supplied.
                var principal = new ClaimsIdentity(actionContext.RequestContext.Principal.Identity);
                errorResponse = VerifySecurityAccess(principal, accessControlAttribute);

                if (errorResponse != null)
                {
                    // The request is attached to the forbidden response so it is tied to the
                    // request that caused it, as it would be for a response created from the
                    // request.
                    errorResponse.RequestMessage = actionContext.ControllerContext.Request;
                    response = Task.FromResult(errorResponse);
                }
            }

            // The continuation runs only when no forbidden response was built. A denied request
            // therefore never reaches the action, and a null continuation leaves the returned task
            // null.
            if (continuation != null && errorResponse == null)
            {
                response = continuation();
            }

            Log.TraceEnd();
            return response;
        }

        /// <summary>
        /// Verifies the security access.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="accessControlAttribute">The access control attribute.</param>
        /// <returns>A forbidden response when access is denied; otherwise, null.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// accessControlAttribute
        /// or
        /// identity
        /// </exception>
        public HttpResponseMessage VerifySecurityAccess(
            ClaimsIdentity identity,
            AccessControlAttribute accessControlAttribute)
        {
            Log.TraceBegin();
            // Both arguments are checked before any provider is called, so neither provider is
            // ever asked about a missing attribute or identity.
            if (accessControlAttribute == null)
            {
                throw new ArgumentNullException("accessControlAttribute");
            }

            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            string userAction = accessControlAttribute.UserAction;
            string resourceName = accessControlAttribute.ResourceName;
            T resource = AccessControlResourceProvider.GetResource(resourceName);

            HttpResponseMessage httpResponseMessage = null;

            // The resource name is passed alongside the resolved resource, so the security
            // provider receives both even when GetResource returned no resource.
            bool can = SecurityProvider.Can(userAction, identity, resourceName, resource);

            // The extended resource is consulted only after the plain resource is denied, and only
            // when the provider reports extended data. Access is granted if either check passes,
            // so the fallback can widen access but never narrow it.
            if (!can && AccessControlResourceProvider.HasExtendedData)
            {
                T dataResource = AccessControlResourceProvider.GetExtendedResource(resource);
                can = SecurityProvider.Can(userAction, identity, resourceName, dataResource);
            }

            if (!can)
            {
                // The denial body is the localized forbidden message wrapped in ErrorResponse and
                // serialized to JSON, sent as UTF-8 application/json with status 403.
                var response = new ErrorResponse<string>(Properties.Resources.AccessForbiddenMessage);
                string responseMessage = JsonConvert.SerializeObject(response);

                httpResponseMessage = new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.Forbidden,
                    Content = new StringContent(responseMessage, Encoding.UTF8, "application/json")
                };
            }

            Log.TraceEnd();
            return httpResponseMessage;
        }
    }
}
