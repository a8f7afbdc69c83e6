namespace Dratavo.HelpDesk.Framework.RestApi.Security
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Web.Http;
    using System.Web.Http.Controllers;

    /// <summary>
    /// Lets a request through when its user is signed in and holds the claim; a signed-in user without it gets 403,
    /// an anonymous one 401.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ClaimAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// With several of these attributes on one target, each must pass. Claims needed together
        /// go in separate attributes, and alternatives go in one array.
        /// </summary>
        public ClaimAuthorizeAttribute(string claimType, string claimValue)
        {
            ClaimType = claimType;
            ClaimValue = claimValue;
        }

        /// <summary>
        /// Any one of the values is enough.
        /// </summary>
        public ClaimAuthorizeAttribute(string claimType, string[] claimValues)
            : this(claimType, claimValues == null ? null : string.Join(",", claimValues))
        {
            // ClaimValue also holds the joined string, but once ClaimValues is set, each value is
            // checked on its own. When claimValues is null, the single-value check runs with a
            // null ClaimValue.
            ClaimValues = claimValues;
        }

        public string ClaimType { get; private set; }

        public string[] ClaimValues { get; private set; }

        public string ClaimValue { get; private set; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var principal = actionContext.ControllerContext.RequestContext.Principal as ClaimsPrincipal;
            // base.IsAuthorized runs first, so authentication and any Users or Roles on the
            // attribute apply before the claim check. HasClaim ignores case in the type but needs
            // the value exact. An empty ClaimValues array admits no one.
            return base.IsAuthorized(actionContext) && principal != null && (ClaimValues == null ? principal.HasClaim(ClaimType, ClaimValue) : Array.Exists(ClaimValues, value => principal.HasClaim(ClaimType, value)));
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            var principal = actionContext.ControllerContext.RequestContext.Principal;
            if (principal != null && principal.Identity != null && principal.Identity.IsAuthenticated)
            {
                // The body names the claim type but not the accepted values.
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, "The " + ClaimType + " claim is required.");
            }
            else
            {
                base.HandleUnauthorizedRequest(actionContext);
            }
        }
    }
}
