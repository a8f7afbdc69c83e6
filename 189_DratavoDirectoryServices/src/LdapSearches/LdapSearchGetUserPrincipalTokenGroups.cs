using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Threading;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for tokenGroups for a specific user. TokenGroups is only
/// available to the directory entry so the search is against
/// a distinguished name.
/// </summary>
/// <seealso cref="LdapSearchBase" />
public class LdapSearchGetUserPrincipalTokenGroups : LdapSearchBase
{
    /// <summary>
    /// Flag for first request in case we are running searches in parallel
    /// This was required because search was too quick and multiple requests could go through
    /// </summary>
    int _lockCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserPrincipalTokenGroups" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">
    /// The user's distinguished name. This is used as the search
    /// base because the tokenGroups property is only available to
    /// the user entry itself.
    /// </param>
    public LdapSearchGetUserPrincipalTokenGroups(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // Only tokenGroups is requested; it is read from the single user entry.
        SearchAttributeList = new[]
        {
            "tokenGroups",
        };

        // With Base scope this filter only checks that the search base, the user DN, is a
        // user-class object.
        LdapFilter = string.Format(
            CultureInfo.InvariantCulture,
            @"({0}={1})",
            Context.Schema.GeneralAttributes.ObjectClassAttributeName,
            Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue);
    }

    /// <summary>
    /// We only want to look at the base object of the search
    /// which is the user.
    /// </summary>
    /// <value>Object only</value>
    public override SearchScope SearchScope => SearchScope.Base;

    /// <summary>
    /// Gets a value indicating whether this search should follow referrals.
    /// </summary>
    /// <value>
    ///   <c>true</c> if referrals are being chased; otherwise, <c>false</c>.
    /// </value>
    public override bool ChaseReferrals => Context.ConnectionInfo.FollowReferrals;

    /// <summary>
    /// Raw SID byte arrays from the first matching entry; null until a response has been processed.
    /// </summary>
    protected internal object[] SearchResult { get; private set; }

    /// <summary>
    /// Gets the distinguished name of the default search base. This
    /// should be the search base included in the connection info,
    /// or the Root DSES naming context.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns>
    /// The default search base for the search.
    /// </returns>
    public override string GetDefaultDistinguishedName(LdapConnection connection) => SearchString;

    /// <summary>
    /// Check valid result from the LDAP search response.
    /// </summary>
    /// <param name="response">Search response.</param>
    /// <param name="currentConnection">Current LDAP connection.</param>
    /// <returns>True if valid principal found, otherwise False.</returns>
    public override bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection)
    {
        if (response == null || response.Count == 0)
            return false;

        // Only the first caller reads entries. The flag is set before reading, and later callers
        // return true without changing SearchResult.
        if (Interlocked.CompareExchange(ref _lockCount, 1, 0) == 1)
        {
            return true;
        }

        var isSuccess = false;
        foreach (SearchResultEntry entry in response)
        {
            if (entry == null)
                continue;

            // Only the first non-null entry is used; the break stops the loop after it.
            SearchResult = entry.Attributes["tokenGroups"].GetValues(typeof(byte[]));
            isSuccess = true;
            break;
        }

        return isSuccess;
    }
}
