using System.Globalization;

namespace Dratavo.DirectoryServices.LdapSearches;

/// <summary>
/// Search for a user by security identifier. 
/// </summary>
/// <seealso cref="LdapSearchGetUser" />
public class LdapSearchGetUserBySid : LdapSearchGetUser
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LdapSearchGetUserBySid" /> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="searchObject">The search string to which has to send in the search operation.</param>
    public LdapSearchGetUserBySid(DirectoryServiceContext context, string searchObject)
        : base(context, searchObject)
    {
        // Matches user-class entries whose schema id attribute equals SearchString, inserted as
        // given into (&(class=user value)(id=value)).
        LdapFilter = string.Format(
            CultureInfo.InvariantCulture,
            @"(&({0}={1})({2}={3}))",
            Context.Schema.GeneralAttributes.ObjectClassAttributeName,
            Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
            Context.Schema.UserAttributes.IdAttributeName,
            SearchString);
    }
}
