/*
 * Finds groups that list SearchString in their member attribute, replacing the name filter the
 * parent built.
 */
using System.Globalization;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetGroupByPrincipalName : LdapSearchGetGroupByName
    {
        public LdapSearchGetGroupByPrincipalName(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // With schema names objectClass, group and member, a search object X gives
            // "(&(objectClass=group)(member=X))".
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}={0}))", SearchString, Context.Schema.GeneralAttributes.ObjectClassAttributeName, Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue, Context.Schema.GroupAttributes.MemberAttributeName);
        }
    }
}
