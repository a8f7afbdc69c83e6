/*
 * Holds the shared state of an LDAP search: the connection context, the search text, and the
 * filter and attribute list that derived classes set. The constructor rejects search text with
 * characters outside an allow list before anything is stored. The default-container and
 * referral-host lookups are delegated to the context.
 */
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;

namespace Dratavo.IoT.ManagementServer.Services.Ldap;

/// <summary>
///     Base class for searching an Ldap directory. Derived classes provide the filter
///     and the list of attributes to load for every entry.
/// </summary>
public abstract class LdapSearchBase : ILdapSearch
{
    private string _ldapFilter = string.Empty;

    private string[] _searchAttributeList = [];

    /// <summary>
    /// The null checks run before the character check, so a null argument raises
    /// ArgumentNullException rather than the security exception.
    /// </summary>
    protected LdapSearchBase(DirectoryServiceContext context, string searchObject)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(searchObject);

        if (!IsValidSearchObject(searchObject))
        {
            throw new DirectoryServiceSecurityException("Invalid character used in filter: '" + searchObject + "'");
        }

        Context = context;
        SearchString = searchObject;
    }

    public virtual bool ChaseReferrals => false;

    public virtual SearchScope SearchScope => SearchScope.Subtree;

    public string[] SearchAttributeList
    {
        get => _searchAttributeList;
        protected set => _searchAttributeList = value;
    }

    public string LdapFilter
    {
        get => _ldapFilter;
        protected set => _ldapFilter = value;
    }

    public DirectoryServiceContext Context { get; private set; }

    protected internal string SearchString { get; set; }

    public virtual string GetDefaultDistinguishedName(LdapConnection connection)
    {
        return Context.GetRootContainer(connection, Context.RootContainer);
    }

    public abstract bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection);

    public virtual Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response)
    {
        return Context.LoadReferringHostsFromSearchResponse(response);
    }

    /// <summary>
    /// Every character must pass, and an empty search text passes because All returns true for an
    /// empty sequence. For example, john.doe@corp passes, while a*( fails at the asterisk.
    /// </summary>
    protected virtual bool IsValidSearchObject(string searchObject)
    {
        return searchObject.All(IsValidSearchCharacter);
    }

    private bool IsValidSearchCharacter(char x)
    {
        return AllowedSearchChars.Contains(x) || char.IsLetterOrDigit(x);
    }

    /// <summary>
    /// Letters and digits are also allowed through char.IsLetterOrDigit. Parentheses and asterisks,
    /// which carry meaning in LDAP filters, are not in the set, and since the property is virtual,
    /// the constructor's check uses a derived class's set.
    /// </summary>
    protected virtual HashSet<char> AllowedSearchChars { get; set; } = [.. "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789=,.-_; \\#$@"];
}
