/*
 * Reads the distinguished name of the object that SearchString names, using a base-scope search
 * whose base DN is SearchString itself and a filter that matches any object class. The check
 * succeeds only when exactly one entry returns.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetRootContainer : LdapSearchBase
    {
        public LdapSearchGetRootContainer(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            this.LdapFilter = string.Format(CultureInfo.InvariantCulture, "{0}=*", Context.Schema.GeneralAttributes.ObjectClassAttributeName);
        }

        public override SearchScope SearchScope
        {
            get
            {
                return SearchScope.Base;
            }
        }

        public string SearchResult { get; private set; }

        public override bool ChaseReferrals
        {
            get
            {
                return Context.ConnectionInfo.FollowReferrals;
            }
        }

        public override string GetDefaultDistinguishedName(LdapConnection connection)
        {
            return SearchString;
        }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            if (response != null && response.Count == 1)
            {
                SearchResultEntry entry = response.FirstOrDefault();
                // A null entry in a single-item response gives an empty name but still counts as
                // success.
                this.SearchResult = entry != null ? entry.DistinguishedName : string.Empty;
                return true;
            }
            return false;
        }
    }
}
