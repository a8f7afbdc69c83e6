/*
 * Finds groups that contain SearchString as a member, either directly or through nested groups,
 * overriding the name filter.
 */
using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetGroupByPrincipalNameActiveDirectory : LdapSearchGetGroupByName
    {
        public LdapSearchGetGroupByPrincipalNameActiveDirectory(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // 1.2.840.113556.1.4.1941 is the Active Directory in-chain matching rule, which
            // follows the member attribute transitively through nested groups.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}:1.2.840.113556.1.4.1941:={0}))", SearchString,
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue,
                Context.Schema.GroupAttributes.MemberAttributeName);
        }
    }
}
