/*
 * Reads maxPwdAge from the object named by the context's default naming context, using a
 * base-scope search. It parses the value as a long into SearchResult, which stays 0 until a
 * response holding the attribute arrives.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetMaxPwdAge : LdapSearchBase
    {
        private const string Maxpwdage = "maxPwdAge";

        public LdapSearchGetMaxPwdAge(DirectoryServiceContext context)
            : base(context, string.Empty)
        {
            SearchAttributeList = new string[] { Maxpwdage };
            this.LdapFilter = $"({Maxpwdage}=*)"; 
            SearchResult = 0;
        }

        public override SearchScope SearchScope
        {
            get
            {
                return SearchScope.Base;
            }
        }

        protected internal long SearchResult { get; set; }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            if (response != null && response.Count > 0)
            {
                // Only the first entry is used; a base-scope search returns at most the base
                // object itself.
                SearchResultEntry entry = response.ToList()[0];
                if (entry.Attributes.Contains(Maxpwdage))
                {
                    string value = (string)entry.GetFirstValue(Maxpwdage);
                    // long.Parse throws on a value that is not an integer in invariant format,
                    // instead of returning false.
                    this.SearchResult = long.Parse(value, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            return false;
        }

        public override string GetDefaultDistinguishedName(LdapConnection connection)
        {
            return Context.GetDefaultNaming(connection);
        }
    }
}
