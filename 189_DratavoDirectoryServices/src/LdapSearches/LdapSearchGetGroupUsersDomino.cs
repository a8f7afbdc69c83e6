/*
 * Finds one group by its schema id attribute and turns each value of its member attribute into a
 * UserPrincipal, collected in a thread-safe bag. The constructor builds an escaped filter, and
 * CheckSearchResponseWithValidResult loads every non-null entry. SearchResult returns a copy of
 * the bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetGroupUsersDomino : LdapSearchBase
    {
        private ConcurrentBag<UserPrincipal> _searchResult = new ConcurrentBag<UserPrincipal>();

        public LdapSearchGetGroupUsersDomino(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // The id is escaped before it goes into the filter, e.g. "a*b" becomes "a\2ab", so it
            // matches literally.
            this.LdapFilter = $"(&({context.Schema.GeneralAttributes.ObjectClassAttributeName}={context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue})({context.Schema.GroupAttributes.IdAttributeName}={EscapeFilterValue(searchObject)}))";
            SearchAttributeList = new string[] { "member" };
        }

        public override bool ChaseReferrals
        {
            get
            {
                return Context.ConnectionInfo.FollowReferrals;
            }
        }

        protected internal virtual List<UserPrincipal> SearchResult => _searchResult.ToList();

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            // Null or empty responses fail; otherwise the result becomes true once any entry
            // loads, even an entry with no members.
            if (response == null) return false;
            if (response.Count == 0) return false;
            bool flag = false;
            foreach (SearchResultEntry searchResultEntry in response)
            {
                if (searchResultEntry != null)
                {

                    // ArgumentNullException and ArgumentException from an entry are logged and the
                    // entry is skipped. The more specific type must be caught first, or the code
                    // would not compile.
                    try
                    {
                        this.LoadUserPrincipal(searchResultEntry);
                        flag = true;
                    }
                    catch (ArgumentNullException ex)
                    {
                        this.Context.Trace.LogError(ex, ex.Message);
                    }
                    catch (ArgumentException ex)
                    {
                        this.Context.Trace.LogError(ex, ex.Message);
                    }

                }
            }
            return flag;
        }
        private void LoadUserPrincipal(SearchResultEntry entry)
        {
            // An entry without the member attribute yields an empty array and so adds nothing;
            // each value adds one principal built from its string form.
            foreach (var data in entry.Attributes[Context.Schema.GroupAttributes.MemberAttributeName]?.GetValues(typeof(string)) ?? Array.Empty<object>())
            {
                Model.UserPrincipal userPrincipal = new Model.UserPrincipal(data.ToString());
                _searchResult.Add(userPrincipal);
            }
        }

        /// <summary>
        /// The backslash is replaced first so that the escapes added afterwards are not escaped
        /// again; null stays null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
