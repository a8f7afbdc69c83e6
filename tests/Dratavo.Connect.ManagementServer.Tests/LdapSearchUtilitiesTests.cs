using Dratavo.Connect.ManagementServer.Services.Ldap;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class LdapSearchUtilitiesTests
{
    [Fact]
    public void BackslashIsEscapedBeforeTheOtherCharacters()
    {
        // The backslash becomes \5c first; escaping it later would turn \28 and \29 into \5c28 and
        // \5c29.
        Assert.Equal(@"CN=Smith\5c, John \28IT\29", LdapSearchUtilities.EscapeValue(@"CN=Smith\, John (IT)"));
    }
}
