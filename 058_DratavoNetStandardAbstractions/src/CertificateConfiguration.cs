/*
 * Immutable pair of a certificate source text and its password. Construction checks the text, so
 * consumers such as ToX509Certificate can rely on Certificate holding non-blank text.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System;

    public sealed class CertificateConfiguration                                                                
    {                                                                                                           
        public CertificateConfiguration(string certificate, string password)                                    
        {                                                                                                       
            // Null, empty or whitespace-only certificate text throws ArgumentException, so a built
            // instance always holds some text. The password is stored unchecked and may be null.
            this.Certificate = !string.IsNullOrWhiteSpace(certificate) ? certificate : throw new ArgumentException(nameof(certificate));
            this.Password    = password;                                                                        
        }                                                                                                       
                                                                                                                
        public string Certificate { get; }                                                                      
        public string Password    { get; }                                                                      
    }                                                                                                           
}
