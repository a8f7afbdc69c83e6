/*
 * Declares a disposable health check service. Run receives an ICertificateService,
 * RunHealthCheckAsync triggers a check, and results are read back as a HealthCheckRunStatus and a
 * HealthStatusInternalView. Protocol adapter state and management server certificate data come in
 * through the two Update methods.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

public interface IHealthCheckService : IDisposable
{
    /// <summary>
    /// The certificate service is passed in when the service is started, not through another
    /// member.
    /// </summary>
    void Run(ICertificateService certificateService);

    HealthCheckRunStatus GetCurrentHealthCheckRunStatus();

    HealthStatusInternalView GetHealthStatus();

    Task RunHealthCheckAsync();

    void UpdateProtocolAdapterHealthCheckState(ApplicationDbContext context,
        ProtocolAdapterHealthCheckState protocolAdapterHealthCheckState);

    /// <summary>
    /// Takes two thumbprint and expiry pairs, one for the root certificate and one for the
    /// management server certificate, plus a Protocol value.
    /// </summary>
    void UpdateCertificateStatusForMS(string rootCertificateThumbprint, DateTimeOffset rootCertificateExpiryDate,
        string msCertificateThumbprint, DateTimeOffset msCertificateExpiryDate, Protocol protocol);
}
