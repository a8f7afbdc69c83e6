/*
 * Lists the domains of an Active Directory forest from the partitions container.
 * GetDefaultDistinguishedName first reads configurationNamingContext from the root DSE, and the
 * search then runs one level under CN=Partitions. Each entry with a NETBIOS name becomes an
 * LdapServerInfo keyed by that name in upper case. Referrals are always chased, and
 * LoadReferralHostsFromSearchResponse returns the DNS roots of the same entries as referral hosts.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Providers;

namespace Dratavo.DirectoryServices.LdapSearches
{
    public class LdapSearchGetReferralHostInfo : LdapSearchBase
    {
        public LdapSearchGetReferralHostInfo(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            this.LdapFilter = "(nETBIOSName=*)";
            this.SearchAttributeList = new string[] { "nETBIOSName", "dnsRoot", "nCName" };
        }

        public override bool ChaseReferrals
        {
            get { return true; }
        }

        public override SearchScope SearchScope
        {
            get
            {
                return SearchScope.OneLevel;
            }
        }

        /// <summary>
        /// Keyed by the upper-case domain name; the first entry found for a name is kept.
        /// </summary>
        internal ConcurrentDictionary<string, ActiveDirectoryContext.LdapServerInfo> SearchResult { get; } = new ConcurrentDictionary<string, ActiveDirectoryContext.LdapServerInfo>();


        public override string GetDefaultDistinguishedName(LdapConnection connection)
        {
            LdapSearchGetRootDse ldapSearch = new LdapSearchGetRootDse(Context, "configurationNamingContext");
            LdapSearchExtension.DoSearch(ldapSearch, connection);
            // Without a configuration naming context, the base DN is empty.
            if (string.IsNullOrEmpty(ldapSearch.SearchResult)) return string.Empty;
            // E.g. "CN=Configuration,DC=x" gives "CN=Partitions,CN=Configuration,DC=x".
            return "CN=Partitions," + ldapSearch.SearchResult;
        }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
        {
            if (response == null || response.Count == 0) return false;
            foreach (var searchResultEntry in response)
            {
                if (searchResultEntry != null)
                {
                    // Host, domain and base DN are upper-cased, so the checks and keys ignore
                    // case. The ForestDnsZones and DomainDnsZones application partitions are
                    // skipped.
                    var hostName = searchResultEntry.Attributes["dnsRoot"][0].ToString().ToUpperInvariant();
                    if (hostName.Contains("FORESTDNSZONES") || hostName.Contains("DOMAINDNSZONES")) continue;

                    var domainName = searchResultEntry.Attributes["nETBIOSName"][0].ToString().ToUpperInvariant();
                    if (string.IsNullOrEmpty(domainName)) continue;

                    var ldapServerInfo = new ActiveDirectoryContext.LdapServerInfo()
                    {
                        DomainName = domainName,
                        HostName = hostName,
                        BaseDn = searchResultEntry.Attributes["nCName"][0].ToString().ToUpperInvariant(),
                    };


                    // A domain already present is skipped, so the first entry found for it is
                    // kept.
                    if (this.SearchResult.ContainsKey(ldapServerInfo.DomainName.ToUpperInvariant())) continue;
                    SearchResult.AddOrUpdate(ldapServerInfo.DomainName.ToUpperInvariant(), ldapServerInfo,
                        (key, oldvalue) => ldapServerInfo);
                    Trace.LogTrace(string.Format(CultureInfo.InvariantCulture, "Add to Referred Server List: {0}", ldapServerInfo.GetInfo()));
                }
            }
            // Returns false in every case; the gathered servers are held in SearchResult.
            return false;
           
        }
        public override Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response)
        {
            Collection<string> referralHosts = new Collection<string>();
            // Null or empty responses give an empty collection, not null.
            if (response == null || response.Entries.Count == 0) return referralHosts;
            foreach (SearchResultEntry searchResultEntry in response.Entries)
            {
                if (searchResultEntry != null)
                {
                    var hostName = searchResultEntry.Attributes["dnsRoot"][0].ToString().ToUpperInvariant();
                    if (hostName.Contains("FORESTDNSZONES") || hostName.Contains("DOMAINDNSZONES")) continue;
                    referralHosts.Add(hostName);
                }
            }
            return referralHosts;

        }
    }
}
