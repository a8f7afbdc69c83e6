/*
 * Covers the lifecycle of device certificates against a caller-supplied database context:
 * requesting certificates from a certificate authority template, recording metadata and deployment
 * status, querying, locking and deleting. Generation comes as three GetCertificateAsync overloads,
 * each adding to the last: first a certificate to renew from, then a cancellation token and an
 * optional format. The lock members take only a certificate id and no database context. Deletion
 * has several forms: soft, hard by id list, on deploy, and for certificates scheduled for removal.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    using Certificate = Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities.Certificate;

    public interface ICertificateManagementService
    {
        Task<bool> TestConnectionAsync(CertificateAuthorityTemplate certificationAuthority, CancellationToken cancellationToken);

        Task<GeneratedCertificate?> GetCertificateAsync(int deviceId,
            CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate);

        Task<GeneratedCertificate?> GetCertificateAsync(int deviceId,
            CertificateAuthorityTemplate certificationAuthority, CertificateTemplate certificateTemplate,
            Certificate renewFromCertificate);

        /// <summary>
        /// This is the fullest overload; format defaults to null when the caller does not pick one.
        /// </summary>
        Task<GeneratedCertificate?> GetCertificateAsync(int deviceId, CertificateAuthorityTemplate certificationAuthority,
            CertificateTemplate certificateTemplate, Certificate renewFromCertificate, CancellationToken cancellationToken, CertificateFormat? format = null);

        Task<IReadOnlyDictionary<int, bool>> GetCertificateRenewPermissionsAsync(ApplicationDbContext context,
            IReadOnlyCollection<int> certificateIds);

        Task UpdateDeploymentStatusAsync(ApplicationDbContext context, int deviceId, List<int> certificateIdList,
            DeploymentStatus deploymentStatus, string? deployErrorMessage);

        Task<PaginatedItems<CertificateView>> GetAllDeviceCertificatesAsync(ApplicationDbContext context,
            int? deviceId,
            string sortProperty, bool sortAsc, int skip, int take, bool? isDeleted);

        Task DeleteDeviceCertificatesAsync(ApplicationDbContext context, int[] certificateIds);

        /// <summary>
        /// Both parts of the returned tuple are nullable, so callers inspect the tuple to tell a
        /// stored certificate from an error code.
        /// </summary>
        Task<(Certificate? cert, ErrorCode? errorCode)> AddCertificateMetadataAsync(ApplicationDbContext context, Certificate certMetadata, IDevice device);

        List<Certificate> FetchDeviceCertificatesForDeployment(ApplicationDbContext context, int id, string thumbprint);

        /// <summary>
        /// saveChanges defaults to true here, while SetCertificateIsRenewedAsync has the same flag
        /// with no default, so callers there must choose it.
        /// </summary>
        Task SetCertificateErrorMessageAsync(ApplicationDbContext context, IEnumerable<int> enumerable,
            string errorMessage,
            bool saveChanges = true);

        Task SetCertificateIsRenewedAsync(ApplicationDbContext context, Certificate renewOfCert, bool v, bool saveChanges);

        /// <summary>
        /// LockCertificate returns a bool, IsLocked only queries, and UnlockCertificate returns
        /// nothing, so any caller that takes a lock should pair it with an unlock.
        /// </summary>
        bool IsLocked(int certificateId);
        void UnlockCertificate(int certificateId);
        bool LockCertificate(int certificateId);
        Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, List<int> list);
        Task<CertificateTemplate> GetTemplateWithUpdateLastUsedForCertificateGenerationAsync(ApplicationDbContext context,
            int certTemplateId);
        /// <summary>
        /// The return type is nullable and shouldThrow defaults to true, so a caller passing false
        /// must handle a null template.
        /// </summary>
        Task<CertificateAuthorityTemplate?> GetCATemplateByIdAsync(ApplicationDbContext context, int caTemplateId, bool shouldThrow = true);
        Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds);
        Task HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds);
        Task DeleteCertificateOnDeployAsync(ApplicationDbContext context, List<int> certificateIds);
        Task DeleteCertificatesScheduledForRemovalAsync(ApplicationDbContext context);
    }
}
