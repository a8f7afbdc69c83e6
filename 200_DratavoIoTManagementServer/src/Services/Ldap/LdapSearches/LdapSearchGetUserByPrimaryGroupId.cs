/*
 * Runs a user search whose complete LDAP filter is supplied by the caller instead of being built
 * from a template.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetUserByPrimaryGroupId : LdapSearchGetUser
    {
        /// <summary>
        /// The set includes filter syntax characters such as parentheses, &amp;, | and =.
        /// </summary>
        protected override HashSet<char> AllowedSearchChars { get; set; } = new HashSet<char>("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789@/\\.-_()&=|:, ");

        public LdapSearchGetUserByPrimaryGroupId(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            LdapFilter = SearchString;
        }
    }
}
