/*
 * Flat, mutable record for one directory principal; every property is optional, and Detail can
 * carry the full PrincipalBase behind this summary.
 */
namespace Dratavo.Connect.Directories.Models;

public class ADPrincipal
{
    public string? Name { get; set; }

    public string? GUID { get; set; }

    public string? SID { get; set; }

    public string? DomainName { get; set; }

    public ADPrincipalType PrincipalType { get; set; }

    public string? UserPrincipalName { get; set; }

    public string? LdapDistinguishedName { get; set; }

    public PrincipalBase? Detail { get; set; }

    public string? DisplayName { get; set; }
}
