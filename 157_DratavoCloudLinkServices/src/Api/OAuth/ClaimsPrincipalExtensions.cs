namespace Dratavo.CloudLink.Services.Api.OAuth
{
    using Dratavo.CloudLink.Common;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;

    /// <summary>
    /// Provides set of Extension methods for <see cref="IPrincipal"/> and descendant implementation related <see cref="ClaimsPrincipal"/> and <see cref="ClaimsIdentity"/>. 
    /// </summary>
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Finds the single claim of the specified type, or returns <c>null</c>.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <param name="type">The type of the claim.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="type"/> is <see langword="null" />.
        /// </exception>
        /// <returns>The claim.</returns>
        public static string FindClaim(this IPrincipal principal, string type)
        {
            // Only a null or whitespace type is rejected here; a principal that is not a
            // ClaimsPrincipal fails later with an InvalidCastException.
            Validate.NotNullOrWhiteSpace(type, nameof(type));
            // SingleOrDefault throws InvalidOperationException when the principal carries two
            // claims of this type, so this suits only claim types that are issued once. The type
            // match is ordinal and case-sensitive.
            return GetClaimsPrincipal(principal).Claims.SingleOrDefault(c => c.Type.Equals(type))?.Value;
        }

        /// <summary>
        /// Add claim to principal
        /// </summary>
        /// <param name="principal">The IPrincipal instance we want to add the claims into.</param>
        /// <param name="type">The type of the claim to add.</param>
        /// <param name="value">The value of the claim to add.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="type"/> is <see langword="null" />.
        /// </exception>
        public static void AddClaim(this IPrincipal principal, string type, string value)
        {
            Validate.NotNullOrWhiteSpace(type, nameof(type));

            // The claim is added to the primary identity only, and that identity must be a
            // ClaimsIdentity or the cast throws.
            GetClaimsIdentity(principal).AddClaim(new Claim(type, value));
        }

        /// <summary>
        /// Adds multiple claims to the principal.
        /// </summary>
        /// <param name="principal">The IPrincipal instance we want to add the claims into.</param>
        /// <param name="claims">The claims to add.</param>
        public static void AddClaims(this IPrincipal principal, IDictionary<string, string> claims)
        {
            Validate.NotNull(claims, nameof(claims));

            // Each dictionary entry becomes one claim. Since dictionary keys are unique, this call
            // cannot add two claims of the same type, but claims already on the identity are left
            // in place.
            GetClaimsIdentity(principal).AddClaims(claims.Select(p => new Claim(p.Key, p.Value)));
        }

        /// <summary>
        /// Gets all claims in the principal as key/value pairs.
        /// </summary>
        /// <param name="principal">The principal instance from which we want to retreive the claims.</param>
        public static IReadOnlyDictionary<string, string> GetClaims(this IPrincipal principal) => GetClaimsPrincipal(principal).Claims.ToDictionary(c => c.Type, c => c.Value);

        /// <summary>
        /// Gets the <see cref="ClaimsIdentity"/> instance held by the principal.
        /// </summary>
        /// <param name="principal">The principal from which to retrieve the claims identity.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     <paramref name="principal"/> is <see langword="null" />.
        /// </exception>
        public static ClaimsIdentity GetClaimsIdentity(this IPrincipal principal)
        {
            Validate.NotNull(principal, nameof(principal));
            // This is a direct cast, not an as-cast, so any other identity type throws
            // InvalidCastException rather than returning null.
            return (ClaimsIdentity) principal.Identity;
        }

        private static ClaimsPrincipal GetClaimsPrincipal(this IPrincipal principal)
        {
            Validate.NotNull(principal, nameof(principal));
            return (ClaimsPrincipal) principal;
        }
    }
}
