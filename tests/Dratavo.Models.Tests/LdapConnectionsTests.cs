/*
 * Checks that an LDAP connection built with a bind user name and password keeps both and selects
 * basic authentication.
 */
using Dratavo.Identity.Resources.Enums;
using Dratavo.Identity.Resources.Model;
using Xunit;

public class LdapConnectionsTests
{
    [Fact]
    public void ConnectionWithUserNameAndPasswordBindsWithThem()
    {
        var connection = new LdapConnections("corp", 389, "ldap.corp.test", "dc=corp,dc=test",
            LdapTypeEnum.OTHER, EncryptionType.None, "{}", "cn=reader,dc=corp,dc=test", "secret");

        // Comparing one tuple reports all three values when any of them differs.
        Assert.Equal(("cn=reader,dc=corp,dc=test", "secret", AuthenticationTypeEnum.BASIC),
            (connection.UserName, connection.UserPassword, connection.AuthenticationType));
    }
}
