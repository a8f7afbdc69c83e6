/*
 * Collects the SIDs of user entries that match a caller-supplied disabled-user filter. The
 * constructor builds the filter and requests only the user id attribute. Each response check adds
 * non-empty SIDs to a shared bag, and SearchResult returns a copy of that bag as a list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

using Dratavo.DirectoryServices;
using Dratavo.DirectoryServices.LdapSearches;

namespace Dratavo.Identity.DirectoryService.LDAP.Search
{
    public class LdapSearchGetDisabledUsers : LdapSearchBase
    {
        private ConcurrentBag<string> _searchResult = [];
        protected internal List<string> SearchResult
        {
            get { return _searchResult.ToList(); }
        }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            foreach (var r in response)
            {
                var userSid = r != null ? Context.GetUserSid(r) : null;
                if (!string.IsNullOrEmpty(userSid))
                {
                    _searchResult.Add(userSid);
                }
            }
            // Returns true once any SID has been gathered, including from earlier responses,
            // because the bag is never cleared.
            return !_searchResult.IsEmpty;
        }

        public LdapSearchGetDisabledUsers(DirectoryServiceContext context, string disabledUsers) : base(context, string.Empty)
        {
            // With the fragment "(x)", the filter becomes "(&(A=V)(x))", where A is the schema's
            // object-class attribute name and V is its user value.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "(&({1}={2}){0})", disabledUsers, Context.Schema.GeneralAttributes.ObjectClassAttributeName, Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue);
            SearchAttributeList = [Context.Schema.UserAttributes.IdAttributeName];
        }
    }
}
