/*
 * Kinds of token service; the client factory builds a client only for Adfs.
 */
namespace Dratavo.SecurityTokens.Model
{
  public enum SecurityTokenServiceType
  {
    MobiControl,
    Adfs
  }
}
