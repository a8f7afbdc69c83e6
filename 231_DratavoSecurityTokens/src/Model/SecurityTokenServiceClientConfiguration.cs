using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.SecurityTokens.Model
{
  /// <summary>
  /// Input to the client factory. Only the type, the two addresses and the enterprise root reach
  /// the client.
  /// </summary>
  public class SecurityTokenServiceClientConfiguration
  {
    public Uri IssuerAddress { get; set; }

    public Uri TargetAddress { get; set; }

    public SecurityTokenServiceType SecurityTokenServiceType { get; set; }

    public int? CloudLinkId { get; set; }

    //When ADFS server certificate is issued by Enterprise Root certificate
    public X509Certificate2 EnterpriseRootCertificate { get; set; }
  }
}
