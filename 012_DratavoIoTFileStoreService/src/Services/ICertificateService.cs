using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.FileStoreService.Options;

namespace Dratavo.IoT.FileStoreService.Services
{
    public interface ICertificateService
    {
        /// <summary>
        /// Get's the system's currently active root certificate from the database, throws if there is none
        /// </summary>
        /// <exception cref="DratavoIoTException">Could not find a root certificate to decrypt the API token with</exception>
        Task<X509Certificate2> GetApiTokenEncryptionCertificateAsync();
        /// <summary>
        /// Returns the PEM-encoded root certificate that is currently used to secure HTTPS communication, including its full chain
        /// </summary>
        /// <exception cref="DratavoIoTException">Could not find a root certificate to decrypt the API token with</exception>
        Task<string> GetHttpRootCertificatePemGuaranteeIntegrityAsync();
        /// <summary>
        /// Deploy the given certificates to the instance. If the instance is part of a cluster, only leaves will have actual certificate files deployed.
        /// Roots have their certificate files only deployed if they are part of the collection having only updated the config for instance, not deploy anything.
        /// </summary>
        Task DeploySystemCertificatesAsync(CertificateBase64Dto[] certificates);
        /// <summary>
        /// Takes three separate thumbprints, so the system root, the HTTPS root and the HTTPS
        /// server certificate can be switched independently.
        /// </summary>
        Task ActivateSystemCertificatesAsync(string systemRootCertificateThumbprint, string httpRootCertificateThumbprint, string httpServerCertificateThumbprint);
        /// <summary>
        /// Params allows any number of thumbprints, including none; the result holds only the
        /// public part of each certificate.
        /// </summary>
        Task<List<X509Certificate2>> GetCertificatesPublicPortionAsync(params string[] thumbprints);
        /// <summary>
        /// With no options passed, the settings come from configuration; a non-null argument
        /// supplies the database-held options instead.
        /// </summary>
        Task ApplyCertificateSettingsFromConfigAsync(FileStoreOptions? dbConfig = null);

        /// <summary>
        /// Get's the system's currently active root certificate from the database, throws if there is none
        /// </summary>
        /// <exception cref="DratavoIoTException">Could not find a root certificate to decrypt the API token with</exception>
        X509Certificate2 GetSystemRootCertificateFromDb();
    }
}
