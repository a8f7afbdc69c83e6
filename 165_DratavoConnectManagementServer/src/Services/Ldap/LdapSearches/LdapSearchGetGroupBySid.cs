/*
 * Finds groups whose id attribute equals SearchString, replacing the parent's name filter.
 */
using System.Globalization;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetGroupBySid : LdapSearchGetGroupByName
    {
        public LdapSearchGetGroupBySid(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // Arguments {1} and {2} require the schema's group object class, and {3} is the group
            // id attribute compared with the escaped search object {0}.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}={0}))", SearchString, Context.Schema.GeneralAttributes.ObjectClassAttributeName, Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue, Context.Schema.GroupAttributes.IdAttributeName);
        }
    }
}
