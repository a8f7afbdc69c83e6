using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for users by account name.
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserByName : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserByName" /> class.
    /// </summary>
    /// <param name="context">The search context.</param>
    /// <param name="searchObject">The object to search for. This can contain * as a wildcard to match multiple values</param>
    public LdapSearchGetUserByName(DirectoryServiceContext context, string searchObject) : base(context, searchObject)
    {
        LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.AddUserSearchPattern, SearchString);
        // If the schema pattern wraps {0} in asterisks, a caller's own * yields **, which is
        // collapsed here; *jo** becomes *jo*.
        LdapFilter = LdapFilter.Replace("**", "*");
    }
}
