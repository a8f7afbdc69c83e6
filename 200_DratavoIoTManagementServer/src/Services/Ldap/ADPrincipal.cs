/*
 * Mutable data holder for one directory principal: its GUID, SID, distinguished name and user
 * principal name, its names and kind, and an optional PrincipalBase with fuller detail.
 */
namespace Dratavo.IoT.ManagementServer.Services.Ldap;

public class ADPrincipal
{
    public string Name { get; set; }

    public string GUID { get; set; }

    public string SID { get; set; }

    public string DomainName { get; set; }

    public ADPrincipalType PrincipalType { get; set; }

    public string UserPrincipalName { get; set; }

    public string LdapDistinguishedName { get; set; }

    public PrincipalBase Detail { get; set; }

    public string DisplayName { get; set; }
}
