/*
 * Names five sources; Local is zero, this enum's default value.
 */
namespace Dratavo.Connect.Common;

public enum IDPSource
{
    Local,
    DRATAVO_Identity,
    Saml,
    Ldap,
    SAMLSettings
}
