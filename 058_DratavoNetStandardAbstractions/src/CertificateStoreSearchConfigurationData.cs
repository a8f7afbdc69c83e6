/*
 * Mutable, settable form of the four store search values, consumed by the
 * CertificateStoreSearchConfiguration constructor that takes it.
 */
namespace Dratavo.NetStandard.Abstractions
{
    using System.Security.Cryptography.X509Certificates;

    public sealed class CertificateStoreSearchConfigurationData
    {
        public StoreLocation StoreLocation { get; set; }
        public StoreName     StoreName     { get; set; }
        public X509FindType  FindType      { get; set; }
        public string        FindValue     { get; set; }
    }
}
