/*
 * Checks that the object named by the search object exists by reading only that object, using Base
 * scope and a presence filter on the object-class attribute. Its distinguished name is stored in
 * SearchResult.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches
{
    public class LdapSearchGetRootContainer : LdapSearchBase
    {
        public LdapSearchGetRootContainer(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            // For a schema attribute named objectClass, the filter is "objectClass=*", which
            // matches any object.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, "{0}=*", Context.Schema.GeneralAttributes.ObjectClassAttributeName);
        }

        public override SearchScope SearchScope => SearchScope.Base;

        public string? SearchResult { get; private set; }
        public override bool ChaseReferrals => false;

        public override string GetDefaultDistinguishedName(LdapConnection connection) => SearchString;

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry>? response, LdapConnection currentConnection)
        {
            // Exactly one entry counts as found. Any other count returns false and leaves
            // SearchResult as it was, which is null before any success.
            if (response is { Count: 1 })
            {
                var entry = response.Cast<SearchResultEntry>().FirstOrDefault();
                SearchResult = entry?.DistinguishedName ?? string.Empty;
                return true;
            }

            return false;
        }
    }
}
