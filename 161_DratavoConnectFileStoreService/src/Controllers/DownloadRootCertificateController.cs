/*
 * Serves the HTTP root certificate as a cacert.pem download over GET or HEAD, with no
 * authentication required. The PEM text normally comes from in-memory certificate storage. When
 * the caller asks for guaranteed integrity, it comes instead from an ICertificateService resolved
 * for that request. The text is encoded as UTF-8, counted as a download on the telemetry hub and
 * passed through the throttling wrapper before being returned.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Controllers;

[EnableRateLimiting("FileStoreIo")]
[ApiController]
public class DownloadRootCertificateController : FsControllerBase
{
    private readonly CertificateInMemoryStorage certificateStorage;
    private readonly IServiceProvider              services;

    private IFileStoreApiTeleHub fileStoreApiTeleHub;

    public DownloadRootCertificateController(
        CertificateInMemoryStorage certificateService,
        IServiceProvider services,
        IFileStoreApiTeleHub fileStoreApiTeleHub
    )
    {
        certificateStorage = certificateService;
        this.services      = services;
        this.fileStoreApiTeleHub = fileStoreApiTeleHub;
    }

    [HttpGet("root-download")]
    [HttpHead("root-download")]
    [AllowAnonymous]
    public async Task<IActionResult> DownloadFile([FromQuery] bool guaranteeIntegrity = false)
    {
        Log.Debug("File Store API to download root certificate invoked");

        // The download is counted only after the content is obtained, so a failing certificate
        // lookup records no download.
        Stream stream = await GetRootCertificateContentAsync(guaranteeIntegrity);
        const string filenameToDownload = "cacert.pem";
        
        fileStoreApiTeleHub.DownloadStarted();
        stream = ThrottledStream.WrapStreamIfRequired(stream);
        // The last argument enables range processing, so clients can request byte ranges of the
        // PEM.
        return File(stream, "text/plain", filenameToDownload, true);
    }

    private async Task<Stream> GetRootCertificateContentAsync(bool guaranteeIntegrity)
    {
        string pemString = guaranteeIntegrity
            ? await services.GetRequiredService<ICertificateService>().GetHttpRootCertificatePemGuaranteeIntegrityAsync()
            : certificateStorage.HttpRootCertificatePem;

        return new MemoryStream(Encoding.UTF8.GetBytes(pemString));
    }

    /// <summary>
    /// In a static field initializer the current method is the type initializer, whose declaring
    /// type is this controller. Log entries therefore carry the controller's type as their context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
}
