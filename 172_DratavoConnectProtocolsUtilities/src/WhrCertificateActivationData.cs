/*
 * Plain mutable container with no logic, grouping certificate information, a numeric transaction
 * id, an API id string and a status.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.Certificate;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    public class WhrCertificateActivationData
    {
        public CertificateActivationCancellationInfo CertInfo { get; set; }
        /// <summary>
        /// Unsigned, so it never holds negative values.
        /// </summary>
        public uint TransactionId { get; set; }
        public string ApiId { get; set; }
        public CertActionStatus Status { get; set; }
    }
}
