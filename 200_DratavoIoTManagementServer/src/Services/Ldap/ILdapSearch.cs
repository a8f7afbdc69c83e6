using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using Dratavo.IoT.Directories;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
/// Read-only search parameters together with helpers that inspect LDAP responses.
/// </summary>
public interface ILdapSearch
{
    /// <summary>
    ///     Gets the context.
    /// </summary>
    public DirectoryServiceContext Context { get; }

    /// <summary>
    ///     Gets a value indicating whether chase referrals.
    /// </summary>
    public bool ChaseReferrals { get; }

    /// <summary>
    ///     Gets search scope.
    /// </summary>
    public SearchScope SearchScope { get; }

    /// <summary>
    ///     Gets attributes to retrieve.
    /// </summary>
    public string[] SearchAttributeList { get; }

    /// <summary>
    ///     Gets filter.
    /// </summary>
    public string LdapFilter { get; }

    /// <summary>
    /// Resolves a default distinguished name over an already open connection.
    /// </summary>
    string GetDefaultDistinguishedName(LdapConnection connection);

    /// <summary>
    /// Checks the result entries of a search made on the given connection.
    /// </summary>
    bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection);

    /// <summary>
    /// Collects referral hosts from a response. It is used together with ChaseReferrals.
    /// </summary>
    Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response);
}
