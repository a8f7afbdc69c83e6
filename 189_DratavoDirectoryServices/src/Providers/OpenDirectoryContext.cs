/*
 * Supplies the default LDAP schema and the credential rules for an Open Directory server by
 * overriding hooks of DirectoryServiceContext. GetGroupUsers runs a group-member search on
 * DefaultConnection, then resolves each hit through GetUserByAccountName. The credential builders
 * choose whether a bind uses a distinguished name, an account name plus domain, or an email. Group
 * membership values are written as account names, and member-of values as SIDs.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.LdapSearches;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace Dratavo.DirectoryServices.Providers
{
    /// <summary>
    /// Represents an Open Directory context.
    /// </summary>
    public class OpenDirectoryContext : DirectoryServiceContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenDirectoryContext"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="trace">The trace source for tracing.</param>
        /// <param name="connectionSettings">The connection setting.</param>
        public OpenDirectoryContext(LdapConnectionInfo connectionInfo, ILogger trace, ILdapTimeoutSettings connectionSettings)
            : base(connectionInfo, trace, connectionSettings)
        {
        }

        /// <summary>
        /// Retrieves the default schema.
        /// </summary>
        /// <returns>The default schema.</returns>
        public override Schema GetDefaultSchema()
        {
            // Each call builds a new Schema, so changes a caller makes to CustomAttributeNames or
            // the settable search nodes do not carry into later calls.
            return CreateDefaultSchema();
        }

        /// <summary>
        /// Gets the users of specified group.
        /// </summary>
        /// <param name="groupSid">The SID of the group.</param>
        /// <returns>Returns the users of the specified group.</returns>
        public override List<UserPrincipal> GetGroupUsers(string groupSid)
        {
            var ldapSearch = new LdapSearchGetGroupUsersOpenLdap(this, groupSid);
            ldapSearch.DoSearch(DefaultConnection);

            var users = new List<UserPrincipal>();
            foreach (var user in ldapSearch.SearchResult)
            {
                // Hits that resolve to null are dropped, so the list can be shorter than the
                // search result. Each added entry is built from the distinguished name alone, so
                // its SID, account name and other text fields read as empty strings, and
                // CustomAttributes and ExtraInformation are null.
                var userPrincipal = GetUserByAccountName(user.DistinguishedName);
                if (userPrincipal != null)
                {
                    users.Add(new UserPrincipal(userPrincipal.DistinguishedName));
                }
            }

            return users;
        }

        internal static Schema CreateDefaultSchema()
        {
            // Each filter takes the searched value in {0}. Login and SSO match it exactly, while
            // add-user and group filters match by prefix, so 'ann' also finds 'anna'.
            const string loginFilter = "(&(objectClass=apple-user)(|(cn={0})(uid={0})))";
            const string nestedGroupClaimFilter = "(&(objectClass=apple-group)(cn={0}*))";
            const string addUserFilter = "(&(objectClass=apple-user)(|(cn={0}*)(uid={0}*)))";
            const string ssoFilter = "(&(objectClass=apple-user)(mail={0}))";

            var generalAttributes = new GeneralAttributes("objectClass",
                "apple-user",
                "apple-group");

            var rootDseAttributes = new RootDseAttributes("defaultNamingContext");

            // No GUID attribute name is passed for users or groups, so GuidAttributeName stays
            // null, and groups get no add-user pattern.
            var userAttributes = new UserAttributes(
                "apple-generateduid",
                "cn",
                "uid",
                "mail",
                loginFilter,
                addUserFilter,
                "cn",
                "pwdLastSet",
                "givenName",
                "middleName",
                "sn",
                "telephoneNumber",
                ssoFilter);

            var groupAttributes = new GroupAttributes("apple-generateduid",
                "cn",
                "cn",
                "mail",
                nestedGroupClaimFilter,
                "memberUid",
                "apple-group-nestedgroup");

            var schema = new Schema(generalAttributes, rootDseAttributes, userAttributes, groupAttributes);
            return schema;
        }

        protected internal override NetworkCredential CreateNetworkCredentialForDefaultBinding()
        {
            if (ConnectionInfo.UserCredential == null)
            {
                return null;
            }

            // The bind name is a DN under cn=users: name 'jdoe' with root 'dc=corp,dc=local' gives
            // 'uid=jdoe,cn=users,dc=corp,dc=local', and a null RootContainer leaves it ending in
            // 'cn=users,'.
            return new NetworkCredential(
                string.Format(CultureInfo.InvariantCulture, "uid={0},cn=users,{1}", ConnectionInfo.UserCredential.Name, ConnectionInfo.RootContainer),
                ConnectionInfo.UserCredential.Password);
        }

        protected internal override NetworkCredential CreateNetworkCredentialForAuthentication(UserPrincipal user, string password, string domainName)
        {
            if (user == null)
            {
                return null;
            }

            // Without a domain the bind uses the distinguished name; with one it uses the account
            // name plus that domain.
            return string.IsNullOrEmpty(domainName)
                ? new NetworkCredential(user.DistinguishedName, password)
                : new NetworkCredential(user.AccountName, password, domainName);
        }

        protected internal override NetworkCredential CreateNetworkCredentialForAuthentication(string email, string password)
        {
            // Only null is rejected, so an empty email or password still yields a credential.
            return email is null || password is null ? null : new NetworkCredential(email, password);
        }

        protected override string GetGroupMemberAttributeValue(PrincipalBase principal)
        {
            // Account names match the memberUid member attribute of the default schema.
            return principal.AccountName;
        }

        protected override string GetGroupMemberOfAttributeValue(PrincipalBase principal)
        {
            // Unset SIDs read as empty strings.
            return principal.Sid;
        }
    }
}
