/*
 * Contract for a client that exchanges a network credential for an issued token string, exposing
 * its addresses and root certificate.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.SecurityTokens
{
  public interface ISecurityTokenServiceClient
  {
    Uri IssuerAddress { get; }

    Uri TargetAddress { get; }

    X509Certificate2 EnterpriseRootCertificate { get; }

    string IssueToken(NetworkCredential userCredential);
  }
}
