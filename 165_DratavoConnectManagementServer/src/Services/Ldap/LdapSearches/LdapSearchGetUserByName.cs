/*
 * Finds users by name: the value is escaped before the base constructor sees it, then placed into
 * the schema's user search pattern as its {0} argument.
 */
using System.DirectoryServices.Protocols;
using System.Globalization;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetUserByName : LdapSearchGetUser
    {
        public LdapSearchGetUserByName(DirectoryServiceContext context, string searchObject)
            : base(context, LdapSearchUtilities.EscapeValue(searchObject))
        {
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.AddUserSearchPattern, SearchString);
        }
    }
}
