/*
 * Finds a user whose ID attribute equals the given value among entries of the schema's user object
 * class; the value is escaped after the base constructor has handled any "expression:" prefix.
 */
using System.DirectoryServices.Protocols;
using System.Globalization;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetUserBySid : LdapSearchGetUser
    {
        public LdapSearchGetUserBySid(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({0}={1})({2}={3}))",
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
                Context.Schema.UserAttributes.IdAttributeName,
                LdapSearchUtilities.EscapeValue(this.SearchString));
        }
    }
}
