/*
 * Directory service context for Domino LDAP. It supplies a schema built on dominoPerson and
 * dominoGroup objects and lists group members with a Domino-specific search on the default
 * connection. All other behaviour comes from DirectoryServiceContext.
 */
using System.DirectoryServices.Protocols;
using Microsoft.Extensions.Logging;
using Dratavo.DirectoryServices.LdapSearches;
using Dratavo.DirectoryServices.Model;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices.Providers;

public class DominoContext : DirectoryServiceContext
{
    public DominoContext(LdapConnectionInfo connectionInfo, ILogger trace, ILdapTimeoutSettings connectionSettings)
        : base(connectionInfo, trace, connectionSettings)
    {
    }

    public override Schema GetDefaultSchema()
    {
        return CreateDefaultSchema();
    }

    internal static Schema CreateDefaultSchema()
    {
        // Exact user lookup matches cn in full, while the identity and group searches match cn as
        // a prefix. None of these templates filter on account state.
        const string userFilterDomino = "(&(objectClass=dominoPerson)(cn={0}))";
        const string userIdentityDomino = "(&(objectClass=dominoPerson)(cn={0}*))";
        const string groupFilterDomino = "(&(objectClass=dominoGroup)(cn={0}*))";
        const string findUserByMailDomino = "(&(objectClass=dominoPerson)(mail={0}))";
        var commonAttributes = new GeneralAttributes("objectClass", "dominoPerson", "dominoGroup");
        var rootExtension = new RootDseAttributes("namingcontexts");
        // uid serves as id, account name and principal name, and cn is the display name.
        var userExtension = new UserAttributes(
            "uid",
            "cn",
            "uid",
            "mail",
            userFilterDomino,
            userIdentityDomino,
            "uid",
            "pwdLastSet",
            "givenName",
            "middleName",
            "sn",
            "telephoneNumber",
            findUserByMailDomino);
        // Groups use cn for id and names, with member and dominoaccessgroups as the two membership
        // attributes.
        var groupExtension = new GroupAttributes(
            "cn",
            "cn",
            "cn",
            "mail",
            groupFilterDomino,
            "member",
            "dominoaccessgroups");
        var res = new Schema(commonAttributes, rootExtension, userExtension, groupExtension);

        return res;
    }

    public override List<UserPrincipal> GetGroupUsers(string groupSid)
    {
        // Members are read on the default connection and copied into a new list.
        var search = new LdapSearchGetGroupUsersDomino(this, groupSid);
        search.DoSearch(DefaultConnection);
        var res = new List<UserPrincipal>();
        foreach (UserPrincipal user in search.SearchResult)
        {
            res.Add(user);
        }

        return res;
    }
}
