/*
 * ApiResponse whose Result, hidden with new, is a list of LdapConnections.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class LdapConnectionsApiResponse : ApiResponse
    {
        public new List<LdapConnections> Result { get; set; }
    }
}
