using System.Security.Claims;
using System.Text;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Services;
/// <summary>
/// Information about the user related to the identity claims.
/// </summary>
public class UserIdentityInfo
{
    /// <summary>
    /// All claims for the user.
    /// </summary>
    public List<Claim> allClaims;

    /// <summary>
    /// the relayState received in saml for the user
    /// </summary>
    public string relayState;

    /// <summary>
    /// List of external IDs for the Identity providers groups. Note that groups will have been looked up and included in allClaims as normal security roles.
    /// </summary>
    public List<string> groupExternalIds;

    /// <summary>
    /// Security User for this client, taken from claims.
    /// </summary>
    public SecurityUser securityUser;

    /// <summary>
    /// if there is a SAML NameID claim, its value is copied here.
    /// </summary>
    public string claimNameIdentifier;

    /// <summary>
    /// if there is a SAML Session Index, its value is copied here.
    /// </summary>
    public string claimSessionIndex;

    /// <summary>
    /// Maximum Session duration for user session, extracted from the Claims
    /// </summary>
    public DateTime? sessionExpirationUtc;

    public UserIdentityInfo ( )
    {
        securityUser = new SecurityUser ( );
    }

    /// <summary>
    /// Throws if allClaims is still null, since the constructor never sets it; fields other than
    /// securityUser may be null and print empty.
    /// </summary>
    public string ToString ( bool includeDetails )
    {
        StringBuilder sb = new ( );

        // The expiry prints empty when sessionExpirationUtc is null.
        sb.AppendLine ( $"identity user has {allClaims.Count} claims. Session expires {sessionExpirationUtc} utc. " );

        // With includeDetails false, only the claim count and expiry are written, so claim values
        // stay out of the text.
        if ( includeDetails )
        {
            foreach ( Claim c in allClaims )
            {
                sb.AppendLine ( $" claim type={c.Type} value={c.Value}" );
            }

            // A null group list is reported as such rather than joined, which would throw.
            if ( groupExternalIds != null )
            {
                sb.AppendLine ( $"group external ids: {string.Join ( ",", groupExternalIds )}" );
            }
            else
            {
                sb.AppendLine ( $"no group external ids" );
            }

            sb.AppendLine ( $"relayState: {relayState}" );
            sb.AppendLine ( $"claimNameIdentifier: {claimNameIdentifier}" );
            sb.AppendLine ( $"claimSessionIndex: {claimSessionIndex}" );

        }

        return sb.ToString ( );
    }
}
