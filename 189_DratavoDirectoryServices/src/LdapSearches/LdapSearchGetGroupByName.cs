/*
 * Finds groups using the schema's group search pattern with SearchString inserted.
 */
using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetGroupByName : LdapSearchGetGroup
    {
        public LdapSearchGetGroupByName(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.GroupAttributes.SearchPattern, SearchString);
            // Collapses any "**" into a single "*"; this arises when the pattern's wildcards meet
            // a value that already holds "*".
            LdapFilter = LdapFilter.Replace("**", "*"); // HACK
        }
    }
}
