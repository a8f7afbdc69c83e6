namespace Dratavo.HelpDesk.Framework.Security
{
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Claims;

    /// <summary>
    /// This abstract class define attributes and methods to check custom feature-claims and role-claims in users
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class BaseSecurity
    {
        /// <summary>
        /// List constructor
        /// </summary>
        /// <param name="principal">principal coming from the current user who is using the API.</param>
        protected BaseSecurity(ClaimsPrincipal principal)
        {
            // Kept as given; the checks below dereference it, so a null principal makes them
            // throw.
            Principal = principal;
        }

        /// <summary>
        /// Property of type ClaimsPrincipal
        /// </summary>
        protected ClaimsPrincipal Principal { get; private set; }

        /// <summary>
        /// This method is responsible to check if specific feature claims exist in current user
        /// </summary>
        /// <param name="claimName">Feature name</param>
        /// <returns>True if claims exist in current user's list, False otherwise</returns>
        protected bool HasFeatureClaim(string claimName)
        {
            // Matches claims whose type is the literal "Feature" and whose value equals claimName;
            // ClaimsPrincipal.HasClaim checks every identity of the principal, so a feature
            // granted on any attached identity counts.
            return Principal.HasClaim("Feature", claimName);
        }

        /// <summary>
        /// This method is responsible to check if specific role claims exist in current user
        /// </summary>
        /// <param name="claimName">Role name</param>
        /// <returns>True if Role claims exist in current user's list, False otherwise</returns>
        protected bool HasRoleClaim(string claimName)
        {
            // Uses the standard role claim type, so only roles issued under ClaimTypes.Role match;
            // roles stored under another claim type are not seen here.
            return Principal.HasClaim(ClaimTypes.Role, claimName);
        }
    }
}
