using System;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificatesConstants
    {
        /// <summary>
        /// Specifies the minimum allowed time a root certificate must remain valid before it expires.
        /// </summary>
        public static readonly TimeSpan RootCertMinAllowedRestOfExpirationTime = DateTime.UtcNow.AddYears(1) - DateTime.UtcNow;
    }
}
