using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for a specific user by account name. This only checks the username, password is
/// not required.
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserByAccountName : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserByAccountName" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The user's login name.</param>
    public LdapSearchGetUserByAccountName(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // With schema values objectClass, user and sAMAccountName and input jdoe, the filter is
        // (&(objectClass=user)(sAMAccountName=jdoe)); the input is inserted as given.
        LdapFilter = string.Format(
            CultureInfo.InvariantCulture,
            @"(&({0}={1})({2}={3}))",
            Context.Schema.GeneralAttributes.ObjectClassAttributeName,
            Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
            Context.Schema.UserAttributes.AccountNameAttributeName,
            SearchString);
    }
}
