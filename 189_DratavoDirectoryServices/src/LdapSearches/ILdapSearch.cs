using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using Dratavo.DirectoryServices.Model;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Represents a search that is executed in the LDAP directory context
/// to retrieve principals.
/// </summary>
public interface ILdapSearch
{
    /// <summary>
    /// Gets the current directory services context.
    /// </summary>
    /// <value>
    /// The context.
    /// </value>
    DirectoryServiceContext Context { get; }

    /// <summary>
    /// Gets the ldap search filter for the search. This filter is used to to define how the search is
    /// performed and what is returned within the search result. Using a well-formed
    /// custom filter can result in improved performance and reliability.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    string LdapFilter { get; }

    /// <summary>
    /// Gets a value indicating whether this search should follow referrals. This is used within LDAP
    /// to chase cross domain objects.
    /// </summary>
    /// <value>
    ///   <c>true</c> if referrals are being chased; otherwise, <c>false</c>.
    /// </value>
    bool ChaseReferrals { get; }

    /// <summary>
    /// Gets the search scope for the search directory services. The default search scope
    /// is SearchScope.Subtree which will search through all objects within the
    /// search base.
    /// </summary>
    /// <value>
    /// The scope.
    /// </value>
    SearchScope SearchScope { get; }

    /// <summary>
    /// Gets the list of attributes that are returned from the search. This attribute list is
    /// used to control how the search results are performed. Specific attributes can be
    /// requested in order to restrict the amount of data returned in the query. This can provide
    /// improved performance and responsiveness.
    /// </summary>
    /// <value>
    /// The search attribute list.
    /// </value>
    string[] SearchAttributeList { get; }

    /// <summary>
    /// Gets the distinguished name of the default search base. This
    /// should be the search base included in the connection info,
    /// or the Root DSES naming context.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns>
    /// The default search base for the search.
    /// </returns>
    string GetDefaultDistinguishedName(LdapConnection connection);

    /// <summary>
    /// Check valid result from the LDAP search response.
    /// </summary>
    /// <param name="response">Search response.</param>
    /// <param name="currentConnection">Current LDAP connection.</param>
    /// <returns>True if valid principal found, otherwise False.</returns>
    bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection);

    /// <summary>
    /// Loads the referral hosts from search response.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns>A collection of referral hosts returned from the search operation.</returns>
    Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response);
}
