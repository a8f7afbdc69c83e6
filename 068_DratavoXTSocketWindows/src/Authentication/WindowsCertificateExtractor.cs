using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System;
using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows.Authentication;

internal class WindowsCertificateExtractor : ICertificateExtractor
{
    /// <summary>
    /// Every call decodes into this one injected instance and returns it, so a result holds only
    /// until the next call.
    /// </summary>
    private readonly SignedCms signedCms;

    public WindowsCertificateExtractor(SignedCms signedCms)
    {
        this.signedCms = signedCms;
    }

    /// <summary>
    /// Asks crypt32 for the PKCS#7 message embedded in the file and decodes it.
    /// </summary>
    public SignedCms ExtractSignedCms(string filePath)
    {
        // Only a PKCS#7 signature embedded in binary form is accepted; any other file returns
        // null.
        if (!Crypt32.CryptQueryObject(Crypt32.CERT_QUERY_OBJECT_FILE, filePath,
                Crypt32.CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED, Crypt32.CERT_QUERY_FORMAT_FLAG_BINARY, 0,
                out _, out _, out _, out var certStore, out var cryptMsg, IntPtr.Zero))
        {
            return null;
        }

        // Both handles are released whichever way the block exits.
        using (certStore)
        using (cryptMsg)
        {
            // The first call passes no buffer and gets the required size; the second call fills
            // the buffer.
            int size = 0;
            if (!Crypt32.CryptMsgGetParam(cryptMsg, Crypt32.CMSG_ENCODED_MESSAGE, 0, null, ref size))
            {
                return null;
            }

            var encoded = new byte[size];
            if (!Crypt32.CryptMsgGetParam(cryptMsg, Crypt32.CMSG_ENCODED_MESSAGE, 0, encoded, ref size))
            {
                return null;
            }

            // Only the number of bytes the second call reported is decoded.
            signedCms.Decode(encoded.AsSpan(0, size));
            return signedCms;
        }
    }
}
