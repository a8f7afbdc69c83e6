/*
 * Turns a CertificateConfiguration into an X509Certificate2. The certificate text is treated
 * either as a file path or as Base64-encoded certificate bytes.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;

    public static class CertificateConfigurationExtensions                                                      
    {
        public static X509Certificate2 ToX509Certificate(this CertificateConfiguration configuration)          
        {                                                                                                       
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            // File.Exists picks the source: an existing path is loaded from disk, and any other
            // text is decoded as Base64. Text that names no file and is not Base64 therefore
            // throws FormatException.
            return File.Exists(configuration.Certificate)
                ? new X509Certificate2(configuration.Certificate,                                configuration.Password)
                : new X509Certificate2(Convert.FromBase64String(configuration.Certificate),      configuration.Password);
        }                                                                                                       
    }                                                                                                           
}
