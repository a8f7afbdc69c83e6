/*
 * Group-by-member search that keeps the parent's escaping and attribute list but replaces its
 * filter.
 */
using System.Globalization;
using Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class LdapSearchGetGroupByPrincipalNameActiveDirectory : LdapSearchGetGroupByName
    {
        public LdapSearchGetGroupByPrincipalNameActiveDirectory(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // Restricts matches to the schema's group class and compares the member attribute with
            // SearchString through the extended matching rule given by the OID, not by plain
            // equality.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}:1.2.840.113556.1.4.1941:={0}))", SearchString, Context.Schema.GeneralAttributes.ObjectClassAttributeName, Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue, Context.Schema.GroupAttributes.MemberAttributeName);
        }
    }
}
