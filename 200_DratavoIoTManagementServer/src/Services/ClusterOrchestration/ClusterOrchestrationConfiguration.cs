/*
 * Supplies fixed cluster orchestration timings and the certificates currently in use.
 * UseLatestCertificatesAsync reloads the CA certificate and, only when one exists, fetches the
 * server and client pair for this component by the CA thumbprint, then passes the CA to the
 * logging and telemetry clients. Every member is virtual, so a subclass can override the timings
 * or the certificate source.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Services.Certificate;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

public class ClusterOrchestrationConfiguration
{
	private readonly IMsCertificateAccessorService certificateAccessorService;


	/// <summary>
	/// Millisecond values: 10000 is 10 s, 15000 is 15 s, 5000 is 5 s and 60000 is one minute.
	/// </summary>
	public virtual int ConnectTimeoutMSec => 10000;

	public virtual int MessageResponseTimeoutMSec => 15000;

	public virtual int BossFightTickPeriodMSec => 5000;

	public virtual int DelayForPreviousBossSec => 30;

	public virtual int DelayForPreferredPrioritySec => 30;

	public virtual int DefaultLogicTickPeriodMSec => 60000;

	// How long instance is waiting when its communication client is disconnected (no messages to them arrive)
	public virtual int InstanceInactivityIntervalSec => 86400;


	// How long my communication client is waiting for a certificate change
	public virtual int CertificateChangeMaintenanceSec => 120; // 2 min


	public virtual X509Certificate2 ServerCertificate { get; protected set; }

	public virtual X509Certificate2 RootCertificate { get; protected set; }

	public virtual X509Certificate2 ClientCertificate { get; protected set; }


	public ClusterOrchestrationConfiguration(IMsCertificateAccessorService certificateAccessorService)
	{
		this.certificateAccessorService = certificateAccessorService;
	}

	public virtual async Task UseLatestCertificatesAsync()
	{
		RootCertificate = await certificateAccessorService.FetchCaCertificate().ConfigureAwait(false);

		// With no CA, both certificates are cleared, so old ones are not kept. Logging and
		// telemetry keep whatever root certificate they last received.
		if(RootCertificate == null)
		{
			ServerCertificate = null;
			ClientCertificate = null;
		}
		else
		{
			(ServerCertificate, ClientCertificate) = await certificateAccessorService.FetchClusterCertificates(RootCertificate.Thumbprint, MSParameterInfo.ComponentId, X509KeyStorageFlags.DefaultKeySet).ConfigureAwait(false);
			// The root certificate is propagated only after the cluster certificates are fetched,
			// so a failed fetch leaves logging and telemetry unchanged.
			GlobalLogManager.SetLsClientRootCertificate(RootCertificate);
			TelemetryStaticHelper.SetOtelClientRootCertificate(RootCertificate);
		}
	}
}
