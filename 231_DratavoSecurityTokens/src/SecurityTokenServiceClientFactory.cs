/*
 * Turns a client configuration into a token service client. Only the Adfs type yields a client,
 * and its addresses and enterprise root certificate are copied without checks.
 */
using Dratavo.SecurityTokens.Model;
using System;
using System.Globalization;
using System.IO;

namespace Dratavo.SecurityTokens
{
  public class SecurityTokenServiceClientFactory : ISecurityTokenServiceClientFactory
  {
    public ISecurityTokenServiceClient CreateClient(SecurityTokenServiceClientConfiguration serviceConfiguration)
    {
      if (serviceConfiguration == null)
      {
        throw new ArgumentNullException("serviceConfiguration");
      }

      if (serviceConfiguration.SecurityTokenServiceType == SecurityTokenServiceType.Adfs)
      {
        return new AdfsSecurityTokenServiceClient(serviceConfiguration.IssuerAddress, serviceConfiguration.TargetAddress, serviceConfiguration.EnterpriseRootCertificate);
      }

      // Every other type, including MobiControl, ends up here.
      throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Not supported security token service type: {0}", serviceConfiguration.SecurityTokenServiceType));
    }
  }
}
