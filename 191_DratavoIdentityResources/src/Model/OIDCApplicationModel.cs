/*
 * Holds PKCE and consent flags and the list of login redirect URIs.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class OIDCApplicationModel
    {
        public bool UsePKCE { get; set; }
        public bool RequireConsent { get; set; }

        public List<string> LoginRedirectUris { get; set; }
    }
}
