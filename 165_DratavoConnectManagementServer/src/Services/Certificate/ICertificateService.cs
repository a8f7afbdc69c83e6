/*
 * Contract for the server's own certificates: importing and streaming certificate data, root
 * certificates, component certificates derived from a root, and picking the HTTPS certificate at
 * connection time. Component certificates are generated from a root view, then queried, activated
 * and deployed by root thumbprint. ValidateDeploymentRequestAsync and
 * DeployCertificatesFromRootAsync take the same deploy request type. Almost all members take the
 * caller's ApplicationDbContext, except RunAsync, the user permission check and the HTTPS
 * selector.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface ICertificateService
    {
        /// <summary>
        /// useHttpCertificateFromTrustStore defaults to false and the store thumbprint to null, so
        /// a call without arguments uses neither.
        /// </summary>
        Task RunAsync(bool useHttpCertificateFromTrustStore = false, string httpCertificateStoreThumbprint = null);
        Task<MemoryStream> GetCertificateDataStream(ApplicationDbContext context, CertificateDescription request);
        /// <summary>
        /// validateOnly selects a validation-only run; both modes return a
        /// CertificateItemValidationResult.
        /// </summary>
        Task<CertificateItemValidationResult> ImportCertificateAsync(ApplicationDbContext context, Stream memoryStream, string fileName, CertificateDescription certificateDescription, bool validateOnly);
        PaginatedItems<CertificateInfoView> GetRootCertificatesInfo(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take);
        bool CanRunCertificateActionForUser(int? userId = null);
        Task UpdateProtocolAdapterCertificateActionStateAsync(ApplicationDbContext context, TransactionEngine.Communication.ActionResponse actionResponse, string actionId);
        Task<IEnumerable<CertificateInfoView>> GenerateComponentCertificatesFromRootAsync(ApplicationDbContext context, CertificateInfoView certificateInfoView, int userId);
        (IEnumerable<CertificateInfoView> certInfo, bool isActiveInactiveSetIsDeployed) FetchComponentCertificatesStatusFromRoot(ApplicationDbContext dbContext, string rootCertificateThumbprint, bool? isActive);
        /// <summary>
        /// The activation cancellation flag, a wait period in milliseconds and overrideWaitTimer
        /// (false by default) control how activation is applied for the root's certificates.
        /// </summary>
        Task ActivateCertificatesFromRootAsync(ApplicationDbContext context, string rootCertificateThumbprint, bool activationCancellationFlag, int mSWaitPeriodInMilliSeconds, int userId, bool overrideWaitTimer = false);
        Task DeleteRootCertificatesAsync(ApplicationDbContext databaseContext, IEnumerable<int> certIds);
        /// <summary>
        /// Returns the root certificate bytes, which may be null, together with a password string.
        /// </summary>
        Task<(byte[]? certificateBytes, string password)> ExtractRootCertificateBytesAndPassAsync(ApplicationDbContext dbContext);
        Task<ExtractedHttpCertificateInfo> ExtractHttpsCertificateAsync(ApplicationDbContext dbContext);
        /// <summary>
        /// A synchronous selector given the connection and the requested DNS name; its nullable
        /// return means no certificate may be chosen.
        /// </summary>
        X509Certificate2? RunTimeHttpsCertificateSelector(ConnectionContext context, string dnsName);
        /// <summary>
        /// Takes thumbprints, each with an optional component type, and applies one activation
        /// status to all of them, returning the affected certificates.
        /// </summary>
        Task<List<ConnectCertificate>> UpdateIsActiveForAllConnectedCertificatesAsync(ApplicationDbContext context, List<(string thumbprint, ComponentType? component)> thumbprintList, bool activationStatus);
        Task<MemoryStream> GenerateRootCertificateAsync(ApplicationDbContext databaseContext, RootCertificateGenerateRequest generateRequest);
        Task<ComponentWithExternalCertificatesView> GetComponentsWithExternalCertificatesAsync(ApplicationDbContext databaseContext);
        Task<bool> DeployCertificatesFromRootAsync(ApplicationDbContext context, WebEntities.Certificates.ConnectCertificateDeployRequest deployRequest, int userId);
        Task<WebEntities.Certificates.ConnectCertificateDeployValidationResult> ValidateDeploymentRequestAsync(ApplicationDbContext context, WebEntities.Certificates.ConnectCertificateDeployRequest deployRequest);
        Task<string> ExtractRootCertificatePemFormat(ApplicationDbContext context);
    }
}
