/*
 * Numbers the kinds of alternative name. Values 4 and 6 are unused, so the numbers are fixed codes
 * and not a running sequence.
 */
namespace Dratavo.Cryptography
{
    public enum AlternativeNameType
    {
        XcnCertAltNameUnknown = 0,
        XcnCertAltNameOtherName = 1,
        XcnCertAltNameRfc822Name = 2,
        XcnCertAltNameDnsName = 3,
        XcnCertAltNameDirectoryName = 5,
        XcnCertAltNameUrl = 7,
        XcnCertAltNameIpAddress = 8,
        XcnCertAltNameRegisteredId = 9,
        XcnCertAltNameGuid = 10,
        XcnCertAltNameUserPrincipleName = 11
    }
}
