/*
 * Mutable, unvalidated counterpart of CertificateConfiguration with settable properties.
 */
namespace Dratavo.NetStandard.Abstractions
{
    public sealed class CertificateConfigurationData
    {
        public string Certificate { get; set; }
        public string Password    { get; set; }
    }
}
