/*
 * Quartz job that keeps the in-memory HTTP server certificate in line with the certificate marked
 * active in the log database. It first reads only the active thumbprint. It loads the full
 * certificate only when that thumbprint differs from the one held in CertificateInMemoryStorage.
 */
namespace Dratavo.Connect.LoggingService.Api.Jobs
{
	using System;
	using System.Reflection;
	using System.Threading.Tasks;
	using Quartz;
	using Serilog;
	using Dratavo.Connect.Common.Certificate;
	using Dratavo.Connect.Common.Encryption;
	using Dratavo.Connect.LoggingService.Database;
	using MethodBase = System.Reflection.MethodBase;

	public class SyncHttpCertificateJob : IJob
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		public SyncHttpCertificateJob(CertificateInMemoryStorage certificateInMemoryStorage, ILogDatabaseService databaseService)
		{
			CertificateInMemoryStorage = certificateInMemoryStorage;
			DatabaseService = databaseService;
		}

		private CertificateInMemoryStorage CertificateInMemoryStorage { get; }

		private ILogDatabaseService DatabaseService { get; }

		/// <inheritdoc />
		public async Task Execute(IJobExecutionContext context)
		{
			Log.Debug("Synchronizing HTTP certificate with the active one from DB");

			string thumbprint = await DatabaseService.GetActiveServerCertificateThumbprintAsync();
			// With no active certificate recorded, the current in-memory certificate is kept as
			// is.
			if (string.IsNullOrEmpty(thumbprint))
			{
				Log.Error("No active HTTP certificate was found in DB");
				return;
			}

			// The comparison ignores case, so the same thumbprint written in different letter case
			// does not trigger a reload.
			if (string.Equals(thumbprint, CertificateInMemoryStorage.HttpServerCertificateThumbprint, StringComparison.InvariantCultureIgnoreCase))
			{
				Log.Debug("HTTP certificate is up to date. No need to switch");
				return;
			}

			var dataProtector = LsConnectionStringDataProtector.GetDataProtector();
			// Loaded with the same data protector the controller uses when it activates a
			// certificate.
			var certificate = DatabaseService.GetServerCertificate(dataProtector);
			Log.Debug("Switching to new HTTP certificate. Thumbprint = {Thumbprint}", certificate.Thumbprint);
			CertificateInMemoryStorage.UpdateHttpServerCertificate(certificate);
			Log.Debug("Server HTTP server certificate activated {Thumbprint}", certificate.Thumbprint);
		}
	}
}
