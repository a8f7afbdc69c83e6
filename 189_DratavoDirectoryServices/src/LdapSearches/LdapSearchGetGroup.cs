/*
 * Loads group entries into GroupPrincipal objects. The constructors pick the attributes to request
 * from the schema's group attributes, and derived classes set the filter. Each checked response
 * adds its groups to a thread-safe bag, and SearchResult exposes a snapshot copy of that bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public abstract class LdapSearchGetGroup : LdapSearchBase
    {
        /// <summary>
        /// A ConcurrentBag lets entries be added from concurrent checks; it keeps no order, so
        /// SearchResult lists groups in no set order.
        /// </summary>
        private readonly ConcurrentBag<GroupPrincipal> _searchResult = new ConcurrentBag<GroupPrincipal>();

        protected LdapSearchGetGroup(DirectoryServiceContext context, List<string> searchObjects)
            : base(context, searchObjects)
        {
            // An empty string skips the expression prefix handling and only sets the attribute
            // list.
            SetSearchAttributes(string.Empty);
        }

        protected LdapSearchGetGroup(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // Checked after the base constructor has already run with the value.
            if (searchObject == null) throw new ArgumentNullException("searchObject");

            SetSearchAttributes(searchObject);
        }

        private void SetSearchAttributes(string searchObject)
        {
            // A case-insensitive "expression:" prefix is stripped, e.g. "expression:cn=Admins"
            // leaves SearchString as "cn=Admins"; without the prefix, SearchString stays as the
            // base class set it.
            if (searchObject.StartsWith("expression:", StringComparison.OrdinalIgnoreCase))
            {
                SearchString = searchObject.Substring("expression:".Length);
            }

            GroupAttributes groupAttributes = Context.Schema.GroupAttributes;
            List<string> attributes = new List<string>
            {
                groupAttributes.IdAttributeName,
                groupAttributes.AccountNameAttributeName,
                groupAttributes.EmailAttributeName,
                groupAttributes.CommonNameAttributeName,
                groupAttributes.GuidAttributeName
            };
            attributes.AddRange(groupAttributes.CustomAttributeNames);

            // Unset attribute names and repeats are dropped, so if two schema settings name the
            // same attribute it is requested only once.
            SearchAttributeList = attributes.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
        }

        public override bool ChaseReferrals
        {
            get
            {
                return Context.ConnectionInfo.FollowReferrals;
            }
        }

        /// <summary>
        /// Each read builds a new list from the bag, so callers get a copy and changes they make to
        /// it are not kept.
        /// </summary>
        protected internal List<GroupPrincipal> SearchResult => _searchResult.ToList();

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            // An empty response fails at once; a null response skips the loop and also returns
            // false.
            if (response != null && response.Count == 0) return false;
            bool flag = false;
            if (response != null)
            {
                foreach (SearchResultEntry searchResultEntry in response)
                {
                    if (searchResultEntry != null)
                    {
                        // An entry whose loading throws ArgumentNullException is logged and
                        // skipped. The result is true if at least one entry loaded, and other
                        // exceptions propagate.
                        try
                        {
                            GroupPrincipal item = LoadGroupPrincipal(searchResultEntry);
                            flag = true;
                            _searchResult.Add(item);
                        }
                        catch (ArgumentNullException ex)
                        {
                            Trace.LogError("LDAP entry is unsuitable." + ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
            return flag;
        }

        private GroupPrincipal LoadGroupPrincipal(SearchResultEntry entry)
        {
            GroupAttributes groupAttributes = Context.Schema.GroupAttributes;

            // The SID and GUID come from the context's helpers; the other fields are the first
            // value of each configured attribute, cast to string.
            GroupPrincipal groupPrincipal = new GroupPrincipal(
                Context.GetGroupSid(entry), entry.DistinguishedName,
                (string)entry.GetFirstValue(groupAttributes.AccountNameAttributeName),
                (string)entry.GetFirstValue(groupAttributes.CommonNameAttributeName),
                (string)entry.GetFirstValue(groupAttributes.EmailAttributeName),
                Context.GetGroupGuid(entry));

            // Null custom attribute names are skipped; every other name is added with its first
            // value from the entry.
            foreach (string customAttrName in groupAttributes.CustomAttributeNames)
            {
                if (customAttrName != null)
                {
                    string attrValue = (string)entry.GetFirstValue(customAttrName);
                    groupPrincipal.CustomAttributes.Add(customAttrName, attrValue);
                }
            }

            return groupPrincipal;
        }
    }
}
