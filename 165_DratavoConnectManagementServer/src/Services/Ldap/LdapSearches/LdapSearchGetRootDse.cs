/*
 * Reads one attribute from the directory's root entry. The requested attribute name is the search
 * string, the base DN is empty and the scope is Base, so the object-class presence filter matches
 * only that single entry. SearchResult starts empty and is set to the entry's first value only
 * when exactly one entry comes back.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetRootDse : LdapSearchBase
    {
        public LdapSearchGetRootDse(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "({0}=*)", Context.Schema.GeneralAttributes.ObjectClassAttributeName);
            SearchAttributeList = new string[] { SearchString };
            SearchResult = string.Empty;
        }

        public override SearchScope SearchScope
        {
            get { return SearchScope.Base; }
        }

        public string SearchResult { get; private set; }

        public override string GetDefaultDistinguishedName(LdapConnection connection)
        {
            return string.Empty;
        }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            if (response != null && response.Count == 1)
            {
                var entry = response.Cast<SearchResultEntry>().First();
                SearchResult = (string)entry.GetFirstValue(SearchString);
            }
            // Always reports success, so a missing root entry leaves SearchResult empty instead of
            // failing the search.
            return true;
        }
    }
}
