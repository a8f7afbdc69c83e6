/*
 * Group search by name. It escapes the search object and formats it into the schema's group search
 * pattern as argument {0}.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetGroupByName : LdapSearchGetGroup
    {
        /// <summary>
        /// Replaces the inherited allowed-character set with letters, digits and the listed
        /// punctuation.
        /// </summary>
        protected override HashSet<char> AllowedSearchChars { get; set; } = new HashSet<char>("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789=,; \\#.&-_[]`~|@$%^?:{}!'()");

        public LdapSearchGetGroupByName(DirectoryServiceContext context, string searchObject)
            : base(context, LdapSearchUtilities.EscapeValue(searchObject))
        {
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.GroupAttributes.SearchPattern, SearchString);
        }
    }
}
