/*
 * A fallback context that adds only a default schema, built on the generic user and group object
 * classes and uid-based naming, and inherits all other behaviour from DirectoryServiceContext.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices.Providers
{
    /// <summary>
    /// Represents an undefined context.
    /// </summary>
    public class UndefinedContext : DirectoryServiceContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UndefinedContext"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="trace">The trace source for tracing.</param>
        /// <param name="connectionSettings">The connection setting.</param>
        public UndefinedContext(LdapConnectionInfo connectionInfo, ILogger trace, ILdapTimeoutSettings connectionSettings)
            : base(connectionInfo, trace, connectionSettings)
        {
        }

        /// <summary>
        /// Retrieves the default schema.
        /// </summary>
        /// <returns>The default schema.</returns>
        public override Schema GetDefaultSchema()
        {
            return CreateDefaultSchema();
        }

        internal static Schema CreateDefaultSchema()
        {
            // The login and add-user filters are the same string, and both match cn with wildcards
            // around the value.
            const string loginFilter = "(&(objectClass=user)(cn=*  {0}*))";
            const string addUserFilter = "(&(objectClass=user)(cn=*  {0}*))";
            const string nestedGroupClaimFilter = "(&(objectClass=group)(cn=*{0}*))";
            // The bitwise-AND matching rule skips entries whose userAccountControl has bit 2, the
            // disabled-account flag, set; mail must match exactly.
            const string ssoFilter = "(&(objectClass=user)(objectCategory=person)(!(userAccountControl:1.2.840.113556.1.4.803:=2))(mail={0}))";

            var generalAttributes = new GeneralAttributes("objectClass",
                "user",
                "group");

            // RootDSE lookups read namingcontexts here, not defaultNamingContext.
            var rootDseAttributes = new RootDseAttributes("namingcontexts");

            // uid serves as the ID, account-name and user-principal-name attribute, and no GUID
            // attribute name is given to users or groups.
            var userAttributes = new UserAttributes(
                "uid",
                "cn",
                "uid",
                "mail",
                loginFilter,
                addUserFilter,
                "uid",
                "pwdLastSet",
                "givenName",
                "middleName",
                "sn",
                "telephoneNumber",
                ssoFilter);

            // Groups use member for both direct and nested membership.
            var groupAttributes = new GroupAttributes(
                "uid",
                "cn",
                "uid",
                "mail",
                nestedGroupClaimFilter,
                "member",
                "member");

            var schema = new Schema(generalAttributes, rootDseAttributes, userAttributes, groupAttributes);
            return schema;
        }
    }
}
