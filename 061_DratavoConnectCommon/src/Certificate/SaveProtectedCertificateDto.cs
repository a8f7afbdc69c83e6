/*
 * Carries a certificate stream, its target directory, and the file names and encrypted password to
 * write beside it.
 */
using System.IO;

namespace Dratavo.Connect.Common.Certificate
{
    public class SaveProtectedCertificateDto
    {
        public string DirectoryName { get; set; }
        public Stream DataStream { get; set; }
        public string FileName { get; set; }
        public string PasswordEncrypted { get; set; }
        public string PasswordFileName { get; set; }
    }
}
