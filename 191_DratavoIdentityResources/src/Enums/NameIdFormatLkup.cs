/*
 * Lists four SAML NameID formats numbered 1 to 4; serializers that honour EnumMember write each
 * one's format URN instead of its name, so EMAILID becomes the emailAddress URN.
 */
using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// SAML NameIDFormat
    /// </summary>
    public enum NameIdFormatLkup
    {
        [EnumMember(Value = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified")]
        UNSPECIFIED = 1,

        [EnumMember(Value = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress")]
        EMAILID = 2,

        [EnumMember(Value = "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent")]
        PERSISTENT = 3,

        [EnumMember(Value = "urn:oasis:names:tc:SAML:2.0:nameid-format:transient")]
        TRANSIENT = 4,
    }
}
