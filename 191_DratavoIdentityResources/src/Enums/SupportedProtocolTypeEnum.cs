/*
 * Identifies SAML or OAuth as the protocol; the default value 0 matches neither.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum SupportedProtocolTypeEnum
    {
        SAML = 1,
        OAUTH = 2,
    }
}
