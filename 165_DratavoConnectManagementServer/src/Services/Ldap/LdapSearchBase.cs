using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

/// <summary>
/// LDAP search implementation
/// </summary>
public abstract class LdapSearchBase : ILdapSearch
{
    private string[] _searchAttributeList = [];
    private string _ldapFilter = string.Empty;

    /// <summary>
    /// Besides this list, any Unicode letter or digit is accepted. Parentheses, '*', '&amp;', '|'
    /// and '!' are absent, so they cannot change the filter's structure.
    /// </summary>
    protected virtual HashSet<char> AllowedSearchChars { get; set; } = new HashSet<char>("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789=,.-_; \\#$@");

    /// <summary>
    /// Initializes the search
    /// </summary>
    /// <param name="context">LDAP Connection</param>
    /// <param name="searchObject">Filter value</param>
    protected LdapSearchBase(DirectoryServiceContext context, string searchObject)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (searchObject == null)
        {
            throw new ArgumentNullException("searchObject");
        }

        // The check runs in the constructor, so no search object exists with a rejected string.
        // Overrides of IsValidSearchObject run here before the subclass constructor.
        if (!IsValidSearchObject(searchObject))
        {
            throw new DirectoryServiceSecurityException("Invalid character used in filter: '" + searchObject + "'");
        }

        Context = context;
        SearchString = searchObject;
    }

    /// <summary>
    /// Whether referrals are followed
    /// </summary>
    public virtual bool ChaseReferrals
    {
        // Referrals are off unless a subclass overrides this.
        get { return false; }
    }

    /// <summary>
    /// Return scope = subtree
    /// </summary>
    public virtual SearchScope SearchScope
    {
        get { return SearchScope.Subtree; }
    }

    /// <summary>
    /// Attribute list
    /// </summary>
    public string[] SearchAttributeList
    {
        get { return _searchAttributeList; }
        protected set { _searchAttributeList = value; }
    }

    /// <summary>
    /// Ldap query filter
    /// </summary>
    public string LdapFilter
    {
        get { return _ldapFilter; }
        protected set { _ldapFilter = value; }
    }

    /// <summary>
    /// LDAP connection
    /// </summary>
    public DirectoryServiceContext Context { get; private set; }

    /// <summary>
    /// Search value
    /// </summary>
    protected internal string SearchString { get; set; }

    /// <summary>
    /// Gets the default distinguished name from the configured root container.
    /// </summary>
    /// <param name="connection">LDAP Connection</param>
    /// <returns>String or NULL</returns>
    public virtual string GetDefaultDistinguishedName(LdapConnection connection)
    {
        return Context.GetRootContainer(connection, Context.RootContainer);
    }

    /// <summary>
    /// Check the search response of LDAP is returns a valid result.
    /// </summary>
    /// <param name="response">Entry collection</param>
    /// <param name="currentConnection">LDAP connection</param>
    /// <returns>True/False</returns>
    public abstract bool CheckSearchResponseWithValidResult(ICollection<SearchResultEntry> response, LdapConnection currentConnection);

    /// <summary>
    /// Get referral host information from search response message
    /// </summary>
    /// <param name="response">Search response message</param>
    /// <returns>Host information</returns>
    public virtual Collection<string> LoadReferralHostsFromSearchResponse(SearchResponse response)
    {
        return Context.LoadReferringHostsFromSearchResponse(response);
    }

    /// <summary>Checks the provided search string for invalid characters</summary>
    /// <returns><c>true</c> if no invalid characters were found, otherwise <c>false</c></returns>
    protected virtual bool IsValidSearchObject(string searchObject)
    {
        // An empty string passes, because All is true for no characters.
        return searchObject.All<char>(new Func<char, bool>(this.IsValidSearchCharacter));
    }

    private bool IsValidSearchCharacter(char x)
    {
        return AllowedSearchChars.Contains(x) || char.IsLetterOrDigit(x);
    }
}
