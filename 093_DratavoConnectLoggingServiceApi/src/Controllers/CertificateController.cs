/*
 * Exposes HTTP endpoints that store an uploaded password-protected certificate in the log database
 * and switch the server's HTTP certificate to a stored one. Deployment only writes the certificate
 * to the database. Activation marks a certificate active there, then loads it into the shared
 * CertificateInMemoryStorage, which SyncHttpCertificateJob also compares against.
 */
namespace Dratavo.Connect.LoggingService.Api.Controllers
{
	using Serilog;
	using Dratavo.Connect.Common.Certificate;
	using Dratavo.Connect.Common.Encryption;
	using Dratavo.Connect.LoggingService.Database;
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading.Tasks;
	using MethodBase = System.Reflection.MethodBase;
	using Microsoft.AspNetCore.Mvc;

	[ApiController]
	[Route("api/certificate")]
	public class CertificateController: LsControllerBase
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

		public CertificateController(CertificateInMemoryStorage certificateInMemoryStorage,
			ICertificateStreamUtilities certificateUtilities,
			ILogDatabaseService databaseService,
			IDataProtector dataProtector)
		{
			CertificateInMemoryStorage = certificateInMemoryStorage;
			CertificateUtilities = certificateUtilities;
			DatabaseService = databaseService;
			DataProtector = dataProtector;
		}

		private CertificateInMemoryStorage CertificateInMemoryStorage { get; }
		private ICertificateStreamUtilities CertificateUtilities { get; }
		private ILogDatabaseService DatabaseService { get; }
		private IDataProtector DataProtector { get; }

		[HttpPost("deploy")]
		public async Task<IActionResult> DeployCertificateAsync(CertificateBase64Dto certificate)
		{
			Log.Information("Deployment LS of HTTP server certificate started");
			// Both values are required because the bytes are opened below as a password-protected
			// certificate; an empty password is rejected the same way as a missing one.
			if (string.IsNullOrEmpty(certificate.ContentBase64) || string.IsNullOrEmpty(certificate.Password))
			{
				return BadRequest("Missing certificate data or password.");
			}

			// Invalid Base64 or a wrong password throws from these two lines, and neither
			// exception is caught in this action.
			var certificateBytes = Convert.FromBase64String(certificate.ContentBase64);
			var cert = new X509Certificate2(certificateBytes, certificate.Password);
			// The thumbprint computed from the certificate replaces whatever the caller sent, so
			// the DTO stored below matches the actual bytes.
			if (!string.Equals(certificate.Thumbprint, cert.Thumbprint))
			{
				certificate.Thumbprint = cert.Thumbprint;
			}

			var dataProtector = LsConnectionStringDataProtector.GetDataProtector();

			// NotAfter is in local time, so it is converted to UTC before being stored as the
			// expiry.
			if (!DatabaseService.InsertCertificate(certificateBytes, cert.NotAfter.ToUniversalTime(), certificate, dataProtector))
			{
				Log.Error("Could not add the certificate to Db");
				return StatusCode(500);
			}

			Log.Information("LS HTTP Server certificate deployment successful");
			
			return Ok();
		}

		[HttpPost("activate/{thumbprint}")]
		public async Task<IActionResult> ActivateCertificateAsync(string thumbprint)
		{
			Log.Debug("Activating HTTP server certificate {Thumbprint}", thumbprint);
			// The currently loaded thumbprint is passed along with the requested one; on failure
			// nothing in memory changes.
			if (!DatabaseService.ActivateCertificate(thumbprint, CertificateInMemoryStorage.HttpServerCertificateThumbprint))
			{
				Log.Error("Could not Activate the certificate");
				return StatusCode(500);
			}

			var dataProtector = LsConnectionStringDataProtector.GetDataProtector();
			// The certificate is read back only after activation succeeds, so the in-memory copy
			// follows the database without waiting for the sync job.
			var certificate = DatabaseService.GetServerCertificate(dataProtector);
			CertificateInMemoryStorage.UpdateHttpServerCertificate(certificate);
			Log.Debug("Server HTTP server certificate activated {Thumbprint}", thumbprint);

			return Ok();
		}
	}
}
