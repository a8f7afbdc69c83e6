/*
 * Reads maxPwdAge from the single base object of the default naming context and stores it as a
 * long in SearchResult, which stays 0 when no value is found.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class LdapSearchGetMaxPwdAge : LdapSearchBase
    {
        private const string Maxpwdage = "maxPwdAge";

        public LdapSearchGetMaxPwdAge(DirectoryServiceContext context)
            : base(context, string.Empty)
        {
            SearchAttributeList = new[] { Maxpwdage };
            LdapFilter = "(maxPwdAge=*)";
            SearchResult = 0;
        }

        public override SearchScope SearchScope => SearchScope.Base;

        protected internal long SearchResult { get; set; }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry>? response, LdapConnection currentConnection)
        {
            // Only the first entry is examined. A value that long.Parse cannot read makes the
            // check throw FormatException or OverflowException.
            if (response is { Count: > 0 })
            {
                var entry = response.ToList()[0];
                if (entry.Attributes.Contains(Maxpwdage))
                {
                    var value = (string)entry.GetFirstValue(Maxpwdage)!;
                    SearchResult = long.Parse(value, CultureInfo.InvariantCulture);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The search base comes from the context's default naming lookup on the same connection.
        /// Base scope limits the search to that one object.
        /// </summary>
        public override string GetDefaultDistinguishedName(LdapConnection connection) =>
            Context.GetDefaultNaming(connection);
    }
}
