/*
 * Finds groups that hold SearchString as a direct value of the schema's member attribute,
 * overriding the name filter set by the base class.
 */
using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetGroupByPrincipalName : LdapSearchGetGroupByName
    {
        public LdapSearchGetGroupByPrincipalName(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // If the schema names were objectClass, group and member, this gives
            // (&(objectClass=group)(member=X)).
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}={0}))", SearchString,
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue,
                Context.Schema.GroupAttributes.MemberAttributeName);
        }
    }
}
