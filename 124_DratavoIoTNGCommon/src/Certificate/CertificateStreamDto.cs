/*
 * Carries an in-memory certificate with its type, file name and password between certificate
 * routines.
 */
using System.IO;
using Dratavo.IoT.NetStandardCommon.Certificate;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public class CertificateStreamDto
    {
        public CertificateType CertificateType { get; set; }
        public MemoryStream Content { get; set; }
        public string FileName { get; set; }
        public string Password { get; set; }
    }
}
