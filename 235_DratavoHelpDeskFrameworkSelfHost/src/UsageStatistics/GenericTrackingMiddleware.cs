namespace Dratavo.HelpDesk.Framework.UsageStatistics
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using Microsoft.Owin;

    /// <summary>
    /// Records each authenticated request's user, role and MC session with the usage statistics logger.
    /// </summary>
    public class GenericTrackingMiddleware : OwinMiddleware
    {
        private readonly IUsageStatisticsLogger _logger;

        public GenericTrackingMiddleware(OwinMiddleware next, IUsageStatisticsLogger logger)
            : base(next)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override Task Invoke(IOwinContext context)
        {
            // Anonymous requests, and principals that are not claims-based, pass through without
            // being logged.
            var identity = (context.Request.User as ClaimsPrincipal)?.Identity as ClaimsIdentity;
            if (identity != null && identity.IsAuthenticated)
            {
                // Only the first role claim is logged, and users without one are logged as "User".
                // The session id is null when the claim is absent.
                _logger.LogAccess(
                    identity.Name,
                    identity.Claims.Where(claim => claim.Type == ClaimTypes.Role).Select(claim => claim.Value).FirstOrDefault() ?? "User",
                    identity.FindFirst("MobiControlSessionId")?.Value);
            }

            // Logging comes before the rest of the pipeline, so a request is recorded whatever its
            // outcome.
            return Next.Invoke(context);
        }
    }
}
