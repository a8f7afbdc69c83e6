namespace Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;

/// <summary>Provides functionality to search user by primary group id.</summary>
public class LdapSearchGetUserByPrimaryGroupId : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of <see cref="LdapSearchGetUserByPrimaryGroupId" />.
    /// </summary>
    /// <param name="context">Directory service context.</param>
    /// <param name="searchObject">Search filter.</param>
    public LdapSearchGetUserByPrimaryGroupId(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // The whole filter built by the caller is used as-is instead of being wrapped in another
        // pattern.
        LdapFilter = SearchString;
    }

    /// <inheritdoc />
    protected override HashSet<char> AllowedSearchChars { get; set; } = new HashSet<char>(@"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789@/\.-_()&=|:, ");
}
