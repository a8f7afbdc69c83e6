namespace Dratavo.HelpDesk.Framework.AccessControl.Providers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Text;
    using System.Web.Http;
    using Newtonsoft.Json;

    /// <summary>
    /// Allows a user action on a resource when the identity holds the claim of one of the action's access rules;
    /// a rule without a claim value accepts any value of its claim type; an action without rules is allowed to no one.
    /// </summary>
    public class SecurityProvider<T> : ISecurityProvider<T>
    {
        public SecurityProvider(ISecurityRulesProvider rulesProvider, IAccessControlResourceProvider<T> resourceProvider)
        {
            RulesProvider = rulesProvider ?? throw new ArgumentNullException(nameof(rulesProvider));
            ResourceProvider = resourceProvider ?? throw new ArgumentNullException(nameof(resourceProvider));
        }

        private ISecurityRulesProvider RulesProvider { get; }

        private IAccessControlResourceProvider<T> ResourceProvider { get; }

        public bool Can(string userAction, ClaimsIdentity identity, string resourceName, T resource)
        {
            return identity != null && identity.IsAuthenticated
                && RulesProvider.GetRules(resourceName, userAction).Any(rule => rule.ClaimValue == null
                    ? identity.HasClaim(claim => claim.Type == rule.ClaimType)
                    : identity.HasClaim(rule.ClaimType, rule.ClaimValue));
        }

        /// <summary>
        /// Throws <see cref="HttpResponseException"/> 403, with the body the access-control filter denies with.
        /// </summary>
        public void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, T resource)
        {
            if (!Can(userAction, identity, resourceName, resource))
            {
                var body = JsonConvert.SerializeObject(new ErrorResponse<string>(Properties.Resources.AccessForbiddenMessage));
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
            }
        }

        public void EnsureCan(string userAction, ClaimsIdentity identity, string resourceName, string resourceId)
        {
            EnsureCan(userAction, identity, resourceName, ResourceProvider.GetResource(resourceId));
        }
    }
}
