/*
 * Holds a directory principal's name, GUID, SID, domain, UPN and distinguished name as settable
 * nullable strings, plus its ADPrincipalType and an optional PrincipalBase detail.
 */
namespace Dratavo.IoT.Directories.Models;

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
