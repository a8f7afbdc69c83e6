/*
 * Pairs a list of external users with a list of groups.
 */
namespace Dratavo.Identity.Resources.Model 
{
    public class LdapUserGroupsModel
    {
        public List<ExternalUser> Users{ get; set; }

        public List<Group> Groups { get; set; }
    }
}
