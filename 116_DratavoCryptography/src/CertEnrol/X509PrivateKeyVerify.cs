/*
 * Private-key verification modes numbered 0 to 4. They are single choices, not combinable flags.
 */
namespace Dratavo.Cryptography.CertEnrol
{
    public enum X509PrivateKeyVerify
    {
        VerifyNone = 0,
        VerifySilent = 1,
        VerifySmartCardNone = 2,
        VerifySmartCardSilent = 3,
        VerifyAllowUi = 4
    }
}
