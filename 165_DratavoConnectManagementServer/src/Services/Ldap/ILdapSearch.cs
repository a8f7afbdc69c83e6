using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// One LDAP search request: filter, scope, attributes and referral handling.
/// </summary>
public interface ILdapSearch
{
    /// <summary>
    /// The directory context the search runs against.
    /// </summary>
    DirectoryServiceContext Context { get; }
    string LdapFilter { get; }
    /// <summary>
    /// When true, referrals returned by the server are followed.
    /// </summary>
    bool ChaseReferrals { get; }
    SearchScope SearchScope { get; }
    string[] SearchAttributeList { get; }

    /// <summary>
    /// Resolves the base DN used when none is configured.
    /// </summary>
    string GetDefaultDistinguishedName(LdapConnection connection);

    /// <summary>
    /// Validates the search response has one valid result.
    /// </summary>
    /// <param name="response">Response to validate</param>
    /// <param name="currentConnection">Connection to be used for reading error results.</param>
    /// <returns>If Response is valid</returns>
    bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection);

    /// <summary>
    /// Extracts the hosts of the referred servers obtained in a search response.
    /// </summary>
    /// <param name="response">Response of a search.</param>
    /// <returns>Collection of referral server hosts.</returns>
    Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response);
}
