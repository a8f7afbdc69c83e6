/*
 * Contract for device certificates issued through a certificate authority. It covers testing the
 * authority, getting certificates for devices, tracking deployment, errors and renewal in the
 * database, and several ways of deleting certificates. Database members take the caller's
 * ApplicationDbContext, while the authority-facing GetCertificateAsync overloads and
 * TestConnectionAsync take template objects instead. A lock API keyed by certificate id sits
 * beside these.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    using Certificate = global::Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.Certificate;

    public interface ICertificateManagementService
    {
        Task<bool> TestConnectionAsync(CertificateAuthorityTemplate certificationAuthority, CancellationToken cancellationToken);

        /// <summary>
        /// Three overloads: the second adds a certificate to renew from, and the third also adds a
        /// cancellation token and an optional CertificateFormat. Only the third can be cancelled.
        /// </summary>
        Task<GeneratedCertificate> GetCertificateAsync(int deviceId, CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate);

        Task<GeneratedCertificate> GetCertificateAsync(int deviceId, CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate, Certificate renewFromCertificate);

        Task<GeneratedCertificate> GetCertificateAsync(int deviceId, CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate, Certificate renewFromCertificate, CancellationToken cancellationToken, CertificateFormat? format = null);

        /// <summary>
        /// Returns a map from each requested certificate id to a bool renew permission.
        /// </summary>
        Task<IReadOnlyDictionary<int, bool>> GetCertificateRenewPermissionsAsync(ApplicationDbContext context, IReadOnlyCollection<int> certificateIds);

        Task UpdateDeploymentStatusAsync(ApplicationDbContext context, int deviceId, IEnumerable<int> certificateIdList, DeploymentStatus deploymentStatus, string deployErrorMessage);

        Task<PaginatedItems<CertificateView>> GetAllDeviceCertificatesAsync(ApplicationDbContext context, int? deviceId, string sortProperty, bool sortAsc, int skip, int take, bool? isDeleted);

        Task DeleteDeviceCertificatesAsync(ApplicationDbContext context, int[] certificateIds);

        /// <summary>
        /// Returns a tuple whose parts, the stored Certificate and an ErrorCode, are both nullable.
        /// </summary>
        Task<(Certificate? Certificate, ErrorCode? ErrorCode)> AddCertificateMetadataAsync(ApplicationDbContext context, Certificate certMetadata, IDevice device);

        List<Certificate> FetchDeviceCertificatesForDeployment(ApplicationDbContext context, int id, string thumbprint);

        /// <summary>
        /// saveChanges defaults to true; the caller passes false to leave saving the context to a
        /// later step.
        /// </summary>
        Task SetCertificateErrorMessageAsync(ApplicationDbContext context, IEnumerable<int> enumerable, string errorMessage, bool saveChanges = true);

        Task SetCertificatesAreRenewedAsync(ApplicationDbContext context, IEnumerable<CertificateRenewedInfo> renewalResults);

        /// <summary>
        /// IsLocked, UnlockCertificate and LockCertificate form a per-certificate lock;
        /// LockCertificate returns a bool, so callers can see whether taking the lock succeeded.
        /// </summary>
        bool IsLocked(int certificateId);

        void UnlockCertificate(int certificateId);

        bool LockCertificate(int certificateId);

        Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, List<int> list);

        Task<CertificateTemplate?> GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(ApplicationDbContext context, int certTemplateId);

        /// <summary>
        /// shouldThrow defaults to true, and the nullable return is for calls that pass false.
        /// </summary>
        Task<CertificateAuthorityTemplate?> GetCATemplateByIdAsync(ApplicationDbContext context, int caTemplateId, bool shouldThrow = true);

        Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds);

        /// <summary>
        /// Removal has three entry points: a hard delete by ids, a delete tied to deployment, and
        /// DeleteCertificatesScheduledForRemovalAsync, which needs no ids.
        /// </summary>
        Task HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds);

        Task DeleteCertificateOnDeployAsync(ApplicationDbContext context, IEnumerable<int> certificateIds);

        Task DeleteCertificatesScheduledForRemovalAsync(ApplicationDbContext context);
    }
}
