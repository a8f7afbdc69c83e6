/*
 * Searches for a user by the schema's single sign-on search pattern with SearchString inserted,
 * replacing the filter set by the base user search.
 */
using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetSsoUser : LdapSearchGetUser
    {
        public LdapSearchGetSsoUser(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            this.LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.SsoSearchPattern, SearchString);
           
        }
    }
}
