/*
 * Manages the server's own root and component certificates: startup through RunAsync, import and
 * export of certificate data, generating a root certificate and deriving component certificates
 * from it, activating and deploying them, and choosing the HTTPS certificate when a connection
 * arrives. Several members take a root certificate thumbprint to name the root whose component
 * certificates they handle. Most members take the caller's database context; RunAsync,
 * CanRunCertificateActionForUser and the HTTPS selector do not.
 */
using Microsoft.AspNetCore.Connections;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates;
using Dratavo.IoT.TransactionEngine.Communication;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface ICertificateService
    {
        /// <summary>
        /// Both parameters are optional; by default no trust-store certificate is requested and the
        /// thumbprint is null.
        /// </summary>
        Task RunAsync(bool useHttpCertificateFromTrustStore = false, string httpCertificateStoreThumbprint = null);
        Task<MemoryStream?> GetCertificateDataStream(ApplicationDbContext context, WebEntities.CertificateDescription request);
        Task ImportCertificateAsync(ApplicationDbContext context, Stream memoryStream, string fileName, WebEntities.CertificateDescription certificateDescription);

        PaginatedItems<CertificateInfoView> GetRootCertificatesInfo(ApplicationDbContext context,
            string sortProperty, bool sortAsc, int skip, int take);

        bool CanRunCertificateActionForUser(int? userId = null);

        Task UpdateProtocolAdapterCertificateActionStateAsync(ApplicationDbContext context,
            ActionResponse actionResponse, string actionId);

        Task<IEnumerable<CertificateInfoView>> GenerateComponentCertificatesFromRootAsync(ApplicationDbContext context, CertificateInfoView certificateInfoView, int userId);
        (IEnumerable<CertificateInfoView> certInfoViews, bool isComplete) FetchComponentCertificatesStatusFromRoot(ApplicationDbContext dbContext, string rootCertificateThumbprint, bool? isActive);
        /// <summary>
        /// mSWaitPeriodInMilliSeconds gives a wait period in milliseconds, and overrideWaitTimer,
        /// false by default, lets a caller ask to skip that wait.
        /// </summary>
        Task ActivateCertificatesFromRootAsync(ApplicationDbContext context, 
            string rootCertificateThumbprint, 
            bool activationCancellationFlag,
            int mSWaitPeriodInMilliSeconds,
            int userId,
            bool overrideWaitTimer = false);

        Task DeleteRootCertificatesAsync(ApplicationDbContext databaseContext, IEnumerable<int> certIds);

        Task<(byte[] rootCertificateBytes, string rootCertificatePassword)> ExtractRootCertificateBytesAndPassAsync(ApplicationDbContext dbContext);
        Task<ExtractedHttpCertificateInfo> ExtractHttpsCertificateAsync(ApplicationDbContext dbContext);
        /// <summary>
        /// Takes a connection context and DNS name instead of a database context, and its nullable
        /// return allows no certificate to be selected.
        /// </summary>
        X509Certificate2? RunTimeHttpsCertificateSelector(ConnectionContext context, string dnsName);
        Task<List<ConnectCertificate>?> UpdateIsActiveForAllConnectedCertificatesAsync(ApplicationDbContext context, List<(string, ComponentType?)> thumbprintList, bool activationStatus);
        Task<MemoryStream> GenerateRootCertificateAsync(ApplicationDbContext databaseContext, RootCertificateGenerateRequest generateRequest);
        Task<ComponentWithExternalCertificatesView> GetComponentsWithExternalCertificatesAsync(ApplicationDbContext databaseContext);
        Task<bool> DeployCertificatesFromRootAsync(ApplicationDbContext context, ConnectCertificateDeployRequest deployRequest,
            int userId);
        Task ValidateDeploymentRequestAsync(ApplicationDbContext context,
            ConnectCertificateDeployRequest deployRequest);
        Task<string?> ExtractRootCertificatePemFormat(ApplicationDbContext context);
    }
}
