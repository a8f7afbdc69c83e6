/*
 * Accepts a new HTTP server certificate for the logging service and switches the running server to
 * a stored certificate. Deploy decodes a base64 certificate with its password, takes the
 * thumbprint from the parsed certificate, and saves the bytes, expiry and request data to the
 * database. Activate marks a thumbprint as active in the database, reloads the server certificate
 * from there and hands it to the shared in-memory storage that the server uses.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using Serilog;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.LoggingService.Database;

namespace Dratavo.IoT.LoggingService.Api.Controllers;

[ApiController]
[Route("api/certificate")]
public class CertificateController : ControllerBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public CertificateController(
        CertificateInMemoryStorage certificateInMemoryStorage,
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
    public async Task<IActionResult> DeployCertificateAsync(
        CertificateBase64Dto certificate)
    {
        Log.Information("Deployment LS of HTTP server certificate started");
        // Content and password are both required; if either is null or empty the request gets 400
        // before any decoding is tried.
        if (string.IsNullOrEmpty(certificate.ContentBase64) || string.IsNullOrEmpty(certificate.Password))
        {
            return BadRequest("Missing certificate data or password.");
        }

        // Invalid base64 makes Convert.FromBase64String throw, and a wrong password makes the
        // X509Certificate2 constructor throw; neither is caught here.
        var fileBytes = Convert.FromBase64String(certificate.ContentBase64);
        var certificateX509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(fileBytes, certificate.Password);
        // The stored thumbprint always comes from the parsed certificate, so a missing or
        // mismatched value sent by the client is replaced.
        if (!string.Equals(certificate.Thumbprint, certificateX509.Thumbprint))
        {
            certificate.Thumbprint = certificateX509.Thumbprint;
        }

        var dataProtector = LsConnectionStringDataProtector.GetDataProtector();

        // The expiry is stored in UTC; a false result from the insert turns into a 500 with no
        // body.
        if (!DatabaseService.InsertCertificate(fileBytes, certificateX509.NotAfter.ToUniversalTime(), certificate, dataProtector))
        {
            Log.Error("Could not add the certificate to Db");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }

        Log.Information("LS HTTP Server certificate deployment successful");
        return Ok();
    }

    [HttpPost("activate/{thumbprint}")]
    public async Task<IActionResult> ActivateCertificateAsync(string thumbprint)
    {
        Log.Debug("Activating HTTP server certificate {Thumbprint}", thumbprint);
        // The currently loaded thumbprint is passed along with the requested one, so the database
        // call knows which certificate is in use now.
        if (!DatabaseService.ActivateCertificate(thumbprint, CertificateInMemoryStorage.HttpServerCertificateThumbprint))
        {
            Log.Error("Could not Activate the certificate");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }

        // After activation the certificate is read back from the database rather than built from
        // the request, so memory holds whatever the database now reports as the server
        // certificate.
        var certificate = DatabaseService.GetServerCertificate(LsConnectionStringDataProtector.GetDataProtector());
        CertificateInMemoryStorage.UpdateHttpServerCertificate(certificate);
        Log.Debug("Server HTTP server certificate activated {Thumbprint}", thumbprint);

        return Ok();
    }
}
