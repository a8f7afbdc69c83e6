/*
 * Checks that the LDAP filter for a group's users matches the group by the schema's group id
 * attribute rather than its user id attribute. A small context subclass supplies nothing but the
 * schema.
 */
using System.Collections.Generic;
using Dratavo.Connect.Directories.Schema;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.Ldap.LdapSearches;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class LdapSearchGetGroupUsersTests
{
    [Fact]
    public void GroupIsLookedUpByTheGroupIdAttribute()
    {
        // A directory whose groups carry their id in another attribute than its users.
        var schema = new Schema(
            new GeneralAttributes("objectClass", "person", "group"),
            new RootDseAttributes("defaultNamingContext"),
            new UserAttributes("userSid", "cn", "uid", "mail", "(cn={0})", "(cn={0})", "userPrincipalName", "pwdLastSet", "givenName", "middleName", "sn", "telephoneNumber", "(uid={sam})", "objectGUID", new List<string>()),
            new GroupAttributes("groupSid", "cn", "cn", "mail", "(cn={0})", "member", "memberOf", "objectGUID"));

        // The group id passed in is the value the filter must match.
        var search = new LdapSearchGetGroupUsers(new SchemaOnlyContext(schema), "S-1-5-21-7-513");

        // objectClass comes from the general attributes and groupSid from the group attributes.
        Assert.Equal("(&(objectClass=group)(groupSid=S-1-5-21-7-513))", search.LdapFilter);
    }

    /// <summary>
    /// Overrides only Schema, the one member the search reads here.
    /// </summary>
    private sealed class SchemaOnlyContext(Schema schema) : DirectoryServiceContext
    {
        public override Schema Schema => schema;
    }
}
