namespace Dratavo.HelpDesk.Framework.Security.Extensions
{
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;

    /// <summary>
    /// The MobiControl claims the account service's login puts on a user's identity (MobiControlAuthToken,
    /// MobiControlSessionId).
    /// </summary>
    public static class MobiControlIdentityExtensions
    {
        /// <summary>
        /// This is true only when the auth-token claim exists and is non-empty. The session id is
        /// not checked.
        /// </summary>
        public static bool HasMobiControlClaims(this IIdentity identity)
        {
            return !string.IsNullOrEmpty(identity.GetMobiControlAuthToken());
        }

        public static string GetMobiControlAuthToken(this IIdentity identity)
        {
            return FindClaimValue(identity, "MobiControlAuthToken");
        }

        public static string GetMobiControlSessionId(this IIdentity identity)
        {
            return FindClaimValue(identity, "MobiControlSessionId");
        }

        private static string FindClaimValue(IIdentity identity, string claimType)
        {
            // A null identity or one that is not a ClaimsIdentity yields null, not an exception.
            // The type match is case-sensitive, and the first matching claim wins.
            return (identity as ClaimsIdentity)?.Claims.FirstOrDefault(claim => claim.Type == claimType)?.Value;
        }
    }
}
