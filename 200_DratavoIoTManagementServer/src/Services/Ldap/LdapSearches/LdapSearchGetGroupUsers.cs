/*
 * Finds a directory group by its configured id attribute, reads its primaryGroupToken, then
 * searches for the users who belong to that group directly, through nested groups, or as their
 * primary group. The base search passes the group entries to CheckSearchResponseWithValidResult.
 * That method runs the member search on the same connection and stores the users, which callers
 * then read through SearchResult.
 */
using Dratavo.IoT.Directories.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetGroupUsers : LdapSearchBase
    {
        private ConcurrentBag<UserPrincipal> _searchResult = new ConcurrentBag<UserPrincipal>();

        public LdapSearchGetGroupUsers(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // With objectClass as the class attribute, group as the group value, cn as the id
            // attribute and Admins as the search string, the filter becomes
            // (&(objectClass=group)(cn=Admins)).
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2})({3}={0}))",
                SearchString, Context.Schema.GeneralAttributes.ObjectClassAttributeName, Context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue, Context.Schema.GroupAttributes.IdAttributeName);
            SearchAttributeList = new[] { "primaryGroupToken" };
        }

        public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

        protected internal virtual List<UserPrincipal> SearchResult => _searchResult.ToList();

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            // When no group matched, no member search runs and the stored result keeps its earlier
            // contents.
            if (response == null || response.Count == 0)
            {
                return false;
            }

            var value = false;
            foreach (var searchResultEntry in response)
            {
                if (searchResultEntry != null)
                {
                     var primaryGroupToken = searchResultEntry.GetFirstValue("primaryGroupToken");
                     string distinguishedName = searchResultEntry.DistinguishedName;

                    // The 1.2.840.113556.1.4.1941 matching rule makes memberof match through
                    // nested groups. The primaryGroupID clause adds users whose primary group
                    // token equals this group's.
                    var nestedGroupUsersFilter = string.Format(CultureInfo.InvariantCulture, "(&({0}={1})(|(memberof:1.2.840.113556.1.4.1941:={2})(primaryGroupID={3})))",
                        Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                        Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
                        LdapSearchUtilities.EscapeValue(distinguishedName),
                        primaryGroupToken); // primaryGroupId is the part of sid after -
                    var nestedGroupUsersSearch = new LdapSearchGetUserByPrimaryGroupId(Context, nestedGroupUsersFilter);
                    nestedGroupUsersSearch.DoSearch(currentConnection);
                    // This replaces any earlier results instead of adding to them, and the break
                    // below means only the first non-null group entry is searched.
                    _searchResult = new ConcurrentBag<UserPrincipal>(nestedGroupUsersSearch.SearchResult);
                    value = true;
                    break;
                }
            }

            return value;
        }
    }
}
