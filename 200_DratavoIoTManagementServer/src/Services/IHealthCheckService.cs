using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IHealthCheckService : IDisposable
    {
        void Run(ICertificateService certificateService);

        /// <summary>
        /// Gets the current health check run status.
        /// </summary>
        /// <returns>The status of whether the health check is running, as well as its last time.</returns>
        HealthCheckRunStatus GetCurrentHealthCheckRunStatus();

        /// <summary>
        /// Gets the current health status of the DS and all connected protocol adapters.
        /// </summary>
        /// <returns>The health status object.</returns>
        HealthStatusInternalView GetHealthStatus();

        /// <summary>
        /// Starts a health check run; its progress is reported by GetCurrentHealthCheckRunStatus.
        /// </summary>
        Task RunHealthCheckAsync();

        /// <summary>
        /// Stores a health check state received from a protocol adapter.
        /// </summary>
        void UpdateProtocolAdapterHealthCheckState(ApplicationDbContext context, ProtocolAdapterHealthCheckState protocolAdapterHealthCheckState);
        /// <summary>
        /// Records the thumbprint and expiry date of both the root certificate and the MS
        /// certificate for the given protocol.
        /// </summary>
        void UpdateCertificateStatusForMS(
            string rootCertificateThumbprint, 
            DateTimeOffset rootCertificateExpiryDate, 
            string msCertificateThumbprint, 
            DateTimeOffset msCertificateExpiryDate, 
            Common.Certificate.Protocol protocol);
    }
}
