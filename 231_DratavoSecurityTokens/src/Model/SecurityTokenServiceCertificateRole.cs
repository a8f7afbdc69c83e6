/*
 * Roles a certificate can hold for a token service: encryption, signing, both, or root.
 */
namespace Dratavo.SecurityTokens.Model
{
  public enum SecurityTokenServiceCertificateRole
  {
    EncryptionAndSigning,
    Encryption,
    Signing,
    Root
  }
}
