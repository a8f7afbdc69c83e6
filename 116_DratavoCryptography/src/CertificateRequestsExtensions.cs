using System;
using System.Linq;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// Helpers for certificate replies of enrollment servers.
    /// </summary>
    public static class CertificateRequestsExtensions
    {
        /// <summary>
        /// Turns a Base64 PKCS#7 reply (as EST servers send it, with or without PEM armour lines and line breaks)
        /// into its DER bytes.
        /// </summary>
        public static byte[] FromPkcs7(this string response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            var base64 = response.Split('\n').Select(line => line.Trim()).Where(line => !line.StartsWith("-----", StringComparison.Ordinal));
            return Convert.FromBase64String(string.Concat(base64));
        }
    }
}
