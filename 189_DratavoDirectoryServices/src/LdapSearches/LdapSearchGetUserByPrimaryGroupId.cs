namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for a user by primary group Id. 
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserByPrimaryGroupId : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserByPrimaryGroupId" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The search string to which has to send in the search operation.</param>
    public LdapSearchGetUserByPrimaryGroupId(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // The search string is the whole filter, so callers must pass a complete LDAP filter,
        // optionally prefixed with expression:.
        LdapFilter = SearchString;
    }
}
