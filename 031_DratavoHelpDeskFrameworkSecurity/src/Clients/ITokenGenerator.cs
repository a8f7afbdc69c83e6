namespace Dratavo.HelpDesk.Framework.Security.Clients
{
    using System.Security.Claims;

    /// <summary>
    /// Makes HelpDesk tokens with which a service calls another service on behalf of an identity.
    /// </summary>
    public interface ITokenGenerator
    {
        string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] additionalClaims);

        /// <summary>
        /// A token that expires after <paramref name="tokenDurationInSeconds"/> instead of the configured duration.
        /// </summary>
        string GenerateHelpDeskToken(ClaimsIdentity identity, int tokenDurationInSeconds, params Claim[] additionalClaims);
    }
}
