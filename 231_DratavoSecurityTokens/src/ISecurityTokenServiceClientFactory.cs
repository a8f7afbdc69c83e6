/*
 * Builds a token service client from configuration, with the implementation choosing the client by
 * service type.
 */
using Dratavo.SecurityTokens.Model;

namespace Dratavo.SecurityTokens
{
  public interface ISecurityTokenServiceClientFactory
  {
    ISecurityTokenServiceClient CreateClient(SecurityTokenServiceClientConfiguration serviceConfiguration);
  }
}
