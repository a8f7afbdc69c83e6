using System.Globalization;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Defines the <see cref="LdapSearchGetUserByName" />.
    /// </summary>
    public class LdapSearchGetUserByName : LdapSearchGetUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdapSearchGetUserByName" /> class.
        /// </summary>
        /// <param name="context">The context<see cref="DirectoryServiceContext" />.</param>
        /// <param name="searchObject">The searchObject<see cref="string" />.</param>
        public LdapSearchGetUserByName(DirectoryServiceContext context, string searchObject)
            : base(context, LdapSearchUtilities.EscapeValue(searchObject))
        {
            // The search pattern's {0} placeholder receives the name only after it has been
            // escaped, so the pattern's own parentheses stay as filter syntax. A literal brace in
            // the pattern that is not a placeholder makes string.Format throw.
            LdapFilter = string.Format(CultureInfo.InvariantCulture, Context.Schema.UserAttributes.AddUserSearchPattern, SearchString);
        }
    }
}
