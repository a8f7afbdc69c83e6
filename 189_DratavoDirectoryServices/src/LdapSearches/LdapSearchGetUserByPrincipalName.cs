using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for a user by user principal name.
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserByPrincipalName : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserByPrincipalName" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The object to search for. This can contain * as a wildcard to match multiple values</param>
    public LdapSearchGetUserByPrincipalName(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // Matches user-class entries on the UPN attribute. SearchString is inserted as given, so a
        // * in it acts as a wildcard and can return several users.
        LdapFilter = string.Format(
                CultureInfo.InvariantCulture,
                @"(&({0}={1})({2}={3}))",
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
                Context.Schema.UserAttributes.UserPrincipalNameAttributeName,
                SearchString);
    }
}
