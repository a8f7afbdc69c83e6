/*
 * Describes a stored token service: its name, issuer address and type, plus integer ids referring
 * to signing and encryption certificate files, a root certificate file and an LDAP connection; the
 * nullable ids may be unset.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.SecurityTokens.Model
{
  public class SecurityTokenService
  {
    public int Id { get; set; }

    public string Name { get; set; }

    public Uri IssuerAddress { get; set; }

    public SecurityTokenServiceType SecurityTokenServiceType { get; set; }

    public IEnumerable<int> SigningCertificatesFileIds { get; set; }

    public int? EncryptionCertificateFileId { get; set; }
    
    public int? RootCertificateFileId { get; set; }

    public int? LdapConnectionId { get; set; }
  }
}
