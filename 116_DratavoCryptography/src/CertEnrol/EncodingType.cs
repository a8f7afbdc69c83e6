/*
 * Lists string encodings for certificate data. The members up to XcnCryptStringHexraw take
 * implicit values 0 to 12, and each picks one format.
 */
using System;

namespace Dratavo.Cryptography.CertEnrol
{
    [Flags]
    public enum EncodingType
    {
        XcnCryptStringBase64Header,
        XcnCryptStringBase64,
        XcnCryptStringBinary,
        XcnCryptStringBase64Requestheader,
        XcnCryptStringHex,
        XcnCryptStringHexascii,
        XcnCryptStringBase64Any,
        XcnCryptStringAny,
        XcnCryptStringHexAny,
        XcnCryptStringBase64X509Crlheader,
        XcnCryptStringHexaddr,
        XcnCryptStringHexasciiaddr,
        XcnCryptStringHexraw,
        /// <summary>
        /// Only these three high-bit values act as flags that can be OR-ed onto a format.
        /// </summary>
        XcnCryptStringHashdata = 0x10000000,
        XcnCryptStringStrict = 0x20000000,
        XcnCryptStringNocrlf = 0x40000000
    }
}
