/*
 * Holds options for encoding and formatting X.500 names. Values 0 to 4 pick a single name-string
 * format and are not separate bits, since 3 equals 1 | 2. Every value from 0x00010000 upward is a
 * single bit that can be OR-ed with a format.
 */
using System;

namespace Dratavo.Cryptography.CertEnrol
{
    [Flags]
    public enum X500NameFlags
    {
        /// <summary>
        /// Zero is the value the certificate factory passes to Encode, asking for no format
        /// options.
        /// </summary>
        XcnCertNameStrNone                  = 0,
        XcnCertSimpleNameStr                = 1,
        XcnCertOidNameStr                   = 2,
        XcnCertX500NameStr                  = 3,
        XcnCertXmlNameStr                   = 4,
        XcnCertNameStrDisableIe4Utf8Flag    = 0x00010000,
        XcnCertNameStrEnableT61UnicodeFlag  = 0x00020000,
        XcnCertNameStrEnableUtf8UnicodeFlag = 0x00040000,
        XcnCertNameStrForceUtf8DirStrFlag   = 0x00080000,
        XcnCertNameStrDisableUtf8DirStrFlag = 0x00100000,
        XcnCertNameStrEnablePunycodeFlag    = 0x00200000,
        XcnCertNameStrForwardFlag           = 0x01000000,
        XcnCertNameStrReverseFlag           = 0x02000000,
        XcnCertNameStrCommaFlag             = 0x04000000,
        XcnCertNameStrCrlfFlag              = 0x08000000,
        XcnCertNameStrNoQuotingFlag         = 0x10000000,
        XcnCertNameStrNoPlusFlag            = 0x20000000,
        XcnCertNameStrSemicolonFlag         = 0x40000000
    }
}
