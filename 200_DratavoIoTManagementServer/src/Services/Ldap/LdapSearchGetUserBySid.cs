using System.Globalization;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    /// <summary>
    /// Defines the <see cref="LdapSearchGetUserBySid" />.
    /// </summary>
    public class LdapSearchGetUserBySid : LdapSearchGetUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdapSearchGetUserBySid" /> class.
        /// </summary>
        /// <param name="context">The context<see cref="DirectoryServiceContext" />.</param>
        /// <param name="searchObject">The searchObject<see cref="string" />.</param>
        public LdapSearchGetUserBySid(DirectoryServiceContext context, string searchObject)
            : base(context, searchObject == null ? null : LdapSearchUtilities.EscapeValue(searchObject))
        {
            // A null identifier bypasses escaping and formats as an empty string, giving a filter
            // that ends in "(idAttr=))". Escaping still runs on non-null values so a "*" cannot
            // widen the match to every user.
            LdapFilter = string.Format(CultureInfo.InvariantCulture,
                "(&({0}={1})({2}={3}))",
                Context.Schema.GeneralAttributes.ObjectClassAttributeName,
                Context.Schema.GeneralAttributes.ObjectClassUserAttributeValue,
                Context.Schema.UserAttributes.IdAttributeName,
                SearchString);
        }
    }
}
