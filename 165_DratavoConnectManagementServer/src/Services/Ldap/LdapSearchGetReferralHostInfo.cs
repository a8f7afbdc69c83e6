/*
 * Collects one LdapServerInfo per domain partition, keyed by the upper-cased NetBIOS name, by
 * listing the children of the Partitions container. The check always returns false and
 * ChaseReferrals is always true, so DoSearch never stops at the first host. It takes each domain's
 * dnsRoot from LoadReferralHostsFromSearchResponse and searches every unvisited host in a parallel
 * task. All of these tasks add to the shared concurrent dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    public class LdapSearchGetReferralHostInfo : LdapSearchBase
    {
        // ReSharper disable once MemberCanBePrivate.Global
        private ConcurrentDictionary<string, ActiveDirectoryContext.LdapServerInfo> _searchResult = new ConcurrentDictionary<string, ActiveDirectoryContext.LdapServerInfo>();

        public LdapSearchGetReferralHostInfo(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject)
        {
            LdapFilter = "(nETBIOSName=*)";
            SearchAttributeList = new[] { "nETBIOSName", "dnsRoot", "nCName" };
        }

        public override bool ChaseReferrals => true;

        public override SearchScope SearchScope => SearchScope.OneLevel;

        /// <summary>
        /// Exposes the live dictionary rather than a copy, so callers see entries added from any
        /// host.
        /// </summary>
        internal ConcurrentDictionary<string, ActiveDirectoryContext.LdapServerInfo> SearchResult => _searchResult;

        public override string GetDefaultDistinguishedName(LdapConnection connection)
        {
            // A nested root DSE search on the same connection finds the configuration naming
            // context. For "CN=Configuration,DC=corp,DC=test" the base becomes
            // "CN=Partitions,CN=Configuration,DC=corp,DC=test", and an empty result gives an empty
            // base.
            var rootNamespace = new LdapSearchGetRootDse(Context, "configurationNamingContext");
            LdapSearchExtension.DoSearch(rootNamespace, connection);
            return string.IsNullOrEmpty(rootNamespace.SearchResult) ? string.Empty : $"CN=Partitions,{rootNamespace.SearchResult}";
        }

        public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry>? response, LdapConnection currentConnection)
        {
            if (response == null || response.Count == 0)
            {
                return false;
            }

            foreach (var entry in response)
            {
                if (entry is null)
                {
                    continue;
                }

                // Entries whose upper-cased dnsRoot contains FORESTDNSZONES or DOMAINDNSZONES
                // produce no server info.
                var dnsRoot = entry.Attributes["dnsRoot"][0].ToString()!.ToUpperInvariant();

                // ReSharper disable once InvertIf
                if (!dnsRoot.Contains("FORESTDNSZONES") && !dnsRoot.Contains("DOMAINDNSZONES"))
                {
                    // Domain partitions
                    var domainName = entry.Attributes["nETBIOSName"][0].ToString()!.ToUpperInvariant();

                    // ReSharper disable once InvertIf
                    if (!string.IsNullOrEmpty(domainName))
                    {
                        var ldapInfo = new ActiveDirectoryContext.LdapServerInfo
                        {
                            DomainName = domainName,
                            HostName = dnsRoot,
                            BaseDn = entry.Attributes["nCName"][0].ToString()!.ToUpperInvariant()
                        };

                        // in case of multiple IP addresses, remove the duplicate entries
                        if (!_searchResult.ContainsKey(ldapInfo.DomainName.ToUpperInvariant()))
                        {
                            // Keys, host names and base DNs are all stored upper-cased, so lookups
                            // must use upper-case keys.
                            _searchResult.AddOrUpdate(ldapInfo.DomainName.ToUpperInvariant(), ldapInfo, (_, _) => ldapInfo);
                        }
                    }
                }
            }

            // Returning false sends DoSearch on to the referral phase even after entries were
            // stored.
            return false;
        }

        // ReSharper disable once CyclomaticComplexity
        public override Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response)
        {
            var referrals = new Collection<string>();

            // A null or empty response yields no hosts, which ends the referral recursion on this
            // branch.
            if (response == null || response.Entries.Count == 0)
            {
                return referrals;
            }

            foreach (SearchResultEntry entry in response.Entries)
            {
                if (entry is null)
                {
                    continue;
                }

                var dnsRoot = entry.Attributes["dnsRoot"][0].ToString()!.ToUpperInvariant();

                // ReSharper disable once InvertIf
                if (!dnsRoot.Contains("FORESTDNSZONES") && !dnsRoot.Contains("DOMAINDNSZONES"))
                {
                    // Each host is an upper-cased dnsRoot value. The caller's visited-host set
                    // skips any repeat, and each new host gets a child connection built from a
                    // clone of the context's connection settings.
                    referrals.Add(dnsRoot);
                }
            }

            return referrals;
        }
    }
}
