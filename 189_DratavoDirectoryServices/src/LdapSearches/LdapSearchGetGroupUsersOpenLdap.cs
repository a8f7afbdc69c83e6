/*
 * Reads the members of one group. The constructor builds a filter that matches the group class and
 * the escaped id in the schema's id attribute, and requests only the schema's member attribute.
 * Each non-null entry in a response adds one UserPrincipal per member value to a thread-safe bag,
 * and SearchResult returns a copy of that bag.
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
     internal class LdapSearchGetGroupUsersOpenLdap : LdapSearchBase
     {
        private ConcurrentBag<UserPrincipal> _searchResult = new ConcurrentBag<UserPrincipal>();

        public LdapSearchGetGroupUsersOpenLdap(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // The id goes through EscapeLdapFilterValue, so characters such as "*" match literally
            // instead of acting as wildcards.
            this.LdapFilter = $"(&({context.Schema.GeneralAttributes.ObjectClassAttributeName}={context.Schema.GeneralAttributes.ObjectClassGroupAttributeValue})({context.Schema.GroupAttributes.IdAttributeName}={EscapeLdapFilterValue(searchObject)}))";
            SearchAttributeList = new string[] { context.Schema.GroupAttributes.MemberAttributeName };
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
            // loads, including an entry with no member values.
            if (response == null) return false;
            if (response.Count == 0) return false;
            bool flag = false;
            foreach (SearchResultEntry searchResultEntry in response)
            {
                if (searchResultEntry != null)
                {

                    // ArgumentNullException must be caught before ArgumentException, its base
                    // type; either way the entry is logged and skipped.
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
            var results = entry.Attributes[Context.Schema.GroupAttributes.MemberAttributeName]?.GetValues(typeof(string));
            // A missing member attribute leaves results null, and the entry adds nothing.
            if (results != null)
            {
                foreach (var data in results)
                {
                    Model.UserPrincipal userPrincipal = new Model.UserPrincipal(data.ToString());
                    _searchResult.Add(userPrincipal);
                }
            }
        }

        /// <summary>
        /// Escapes one character at a time into a builder, so no escape is ever re-escaped and the
        /// order of the cases does not matter. For example, "a\b*" becomes "a\5cb\2a". Null returns
        /// null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null) return null;
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
