/*
 * ApiResponse whose Result, hidden with new, is an LdapUserGroupsModel.
 */
namespace Dratavo.Identity.Resources.Model
{
    public class LdapUserGroupsApiResponse : ApiResponse
    {
        public new LdapUserGroupsModel Result { get; set; }
    }
}
