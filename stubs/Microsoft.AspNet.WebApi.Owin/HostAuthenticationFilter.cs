// Stands in for System.Web.Http.HostAuthenticationFilter (Microsoft.AspNet.WebApi.Owin package): makes the identity that
// the OWIN authentication middleware of the given type (e.g. "Bearer") found the request's principal.
namespace System.Web.Http
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Filters;

    public class HostAuthenticationFilter : IAuthenticationFilter
    {
        private const string IdentityKeyPrefix = "security.Identity.";

        public HostAuthenticationFilter(string authenticationType)
        {
            AuthenticationType = authenticationType ?? throw new ArgumentNullException(nameof(authenticationType));
        }

        public string AuthenticationType { get; }

        public bool AllowMultiple => true;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            object environment;
            if (context.Request.Properties.TryGetValue("MS_OwinEnvironment", out environment)
                && ((IDictionary<string, object>)environment).TryGetValue(IdentityKeyPrefix + AuthenticationType, out var identity)
                && identity is ClaimsIdentity claimsIdentity)
            {
                context.Principal = new ClaimsPrincipal(claimsIdentity);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Does nothing in this stub; the package adds this authentication type to the OWIN
        /// challenge.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
