using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using Microsoft.Extensions.Logging;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Holds what StartSearch reads to build a request: base DN, filter, scope and attributes.
/// CheckSearchResponseWithValidResult decides whether referrals are chased.
/// </summary>
public abstract class LdapSearchBase : ILdapSearch
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">the parent directory service context</param>
    protected LdapSearchBase(DirectoryServiceContext context, string searchObject)
    {
        this.Context = context ?? throw new ArgumentNullException(nameof(context));
        this.SearchString = searchObject ?? throw new ArgumentNullException(nameof(searchObject));
        this.Trace = context.Trace;
    }

    /// <summary>
    /// This overload serves batch searches. It sets SearchObjects but leaves SearchString and Trace
    /// unassigned.
    /// </summary>
    protected LdapSearchBase(DirectoryServiceContext context, List<string> searchObjects)
    {
        ArgumentNullException.ThrowIfNull(context, nameof(context));
        ArgumentNullException.ThrowIfNull(searchObjects, nameof(searchObjects));
        this.Context = context;
        this.SearchObjects = searchObjects;
    }

    /// <inheritdoc />
    public abstract bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response,
        LdapConnection currentConnection);

    /// <summary>
    /// Parent context of all searches types
    /// </summary>
    public DirectoryServiceContext Context { get; }

    /// <summary>
    /// Where to search
    /// </summary>
    public virtual SearchScope SearchScope => SearchScope.Subtree;

    /// <summary>
    /// Search filer attribute collection
    /// </summary>
    public string[] SearchAttributeList { get; protected set; } = new string[0];

    /// <summary>
    /// Empty until a derived constructor builds a filter, and StartSearch sends it as is.
    /// </summary>
    public string LdapFilter { get; protected set; } = string.Empty;

    /// <summary>
    /// The base for every search not given a DN. StartSearch calls it only when no DN is passed.
    /// </summary>
    public virtual string GetDefaultDistinguishedName(LdapConnection connection) =>
        this.Context.GetRootContainer(connection, this.Context.RootContainer);

    /// <summary>
    /// Chase referral
    /// </summary>
    public virtual bool ChaseReferrals => false;

    /// <summary>
    /// The object that is searched for
    /// </summary>
    protected string SearchString { get; set; }

    /// <summary>
    /// Search object list
    /// </summary>
    protected List<string> SearchObjects { get; set; }

    /// <summary>
    /// The hosts returned here drive BeginReferringSearch, and an empty collection ends chasing.
    /// </summary>
    public virtual Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response)
    {
        return this.Context.LoadReferringHostsFromSearchResponse(response);
    }

    protected ILogger Trace { get; }
}
