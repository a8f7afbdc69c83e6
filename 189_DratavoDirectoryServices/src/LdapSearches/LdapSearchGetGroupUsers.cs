/*
 * Finds a group by its id attribute, then lists its users with a second LDAP search on the same
 * connection. The constructor's filter asks only for primaryGroupToken.
 * CheckSearchResponseWithValidResult takes the group's distinguished name and token and searches
 * for users who belong to the group through any chain of nested groups, or whose primaryGroupID
 * equals the token. Those users become SearchResult.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetGroupUsers : LdapSearchBase
    {
        private ConcurrentBag<UserPrincipal> _searchResult = new ConcurrentBag<UserPrincipal>();

        public LdapSearchGetGroupUsers(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // Index 0 comes last in the pattern, so SearchString fills the group id comparison
            // while the schema supplies the object class name and value.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}={0}))", SearchString,
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue,
                Context.Schema.GroupAttributes.IdAttributeName);
            SearchAttributeList = new string[] { "primaryGroupToken" };
        }

        public override bool ChaseReferrals
        {
            get
            {
                return Context.ConnectionInfo.FollowReferrals;
            }
        }

        protected internal virtual List<UserPrincipal> SearchResult => _searchResult.ToList();

        [SuppressMessage("ReSharper", "RedundantCheckBeforeAssignment")]
        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            // A null or empty response counts as no valid result, so false is returned and no user
            // search runs.
            if (response == null) return false;
            if (response.Count == 0) return false;
            bool flag = false;
            foreach (SearchResultEntry entry in response)
            {
                if (entry == null) continue;
                object primaryGroupId = entry.GetFirstValue("primaryGroupToken");

                string distinguishedName = entry.DistinguishedName;
                string ldapFilter = string.Format(CultureInfo.InvariantCulture, "(&({0}={1})(|(memberof:1.2.840.113556.1.4.1941:={2})(primaryGroupID={3})))",
                    Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                    Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue, EscapeFilterValue(distinguishedName), primaryGroupId);

                LdapSearchGetUserByPrimaryGroupId ldapSearch = new LdapSearchGetUserByPrimaryGroupId(Context, ldapFilter);
                LdapSearchExtension.DoSearch(ldapSearch, currentConnection);

                // The bag is replaced, not added to, so SearchResult holds only this nested
                // search's users.
                _searchResult = new ConcurrentBag<UserPrincipal>(ldapSearch.SearchResult);

                flag = true;
                // Only the first non-null entry is used; a response made only of null entries
                // returns false.
                break;
            }
            return flag;
        }

        private static string EscapeFilterValue(string value)
        {
            if (value == null) return null;
            // Backslash is escaped first so the backslashes added by later replacements are not
            // escaped again; for example a(b) becomes a\28b\29.
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
