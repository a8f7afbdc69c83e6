/*
 * Accepts authenticated file uploads sent as raw request bodies under upload. A plain POST creates
 * a new stored file, and upload/insert/{token} writes into an existing file at an optional content
 * offset. Both actions record an upload start on the telemetry hub and return the view produced by
 * IFileService. Each builds an IncomingFileInfo from the possibly throttled body stream, the
 * content type and an optional description header.
 */
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Serilog;
using Dratavo.Connect.Common.Attributes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Models;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Controllers;

[EnableRateLimiting("FileStoreIo")]
[Authorize]
[ApiController]
[Route("upload")]
public class UploadController : FsControllerBase
{
    public UploadController(IFileService fileService, IFileStoreApiTeleHub fileStoreApiTeleHub)
    {
        FileService = fileService;
        FileStoreApiTeleHub = fileStoreApiTeleHub;
    }

    private IFileService FileService { get; }
    private IFileStoreApiTeleHub FileStoreApiTeleHub { get; }

    [HttpPost]
    [DisableFormValueModelBinding]
    public async Task<IActionResult> UploadFileAsync([FromQuery] FileUploadRequest fileUploadRequest)
    {
        // The start is counted before the body is read, so uploads that fail later are still
        // counted.
        FileStoreApiTeleHub.UploadStarted();
        IncomingFileInfo incomingFileInfo = GetIncomingFileInfo();
        IFileStoreView uploadFileResult = await FileService.UploadFileAsync(incomingFileInfo, fileUploadRequest)
                                                                .ConfigureAwait(false);
        Log.Debug($"Successfully processed upload request.");
        return Ok(uploadFileResult);
    }

    [HttpPost("insert/{token}")]
    [DisableFormValueModelBinding]
    public async Task<IActionResult> InsertIntoFileAsync(
        [FromRoute] string token,
        [FromQuery] long? contentOffset = null
    )
    {
        FileStoreApiTeleHub.UploadStarted();
        IncomingFileInfo incomingFileInfo = GetIncomingFileInfo();
        IFileStoreView uploadFileResult = await FileService
                                                .InsertIntoFileAsync(incomingFileInfo, token, contentOffset)
                                                .ConfigureAwait(false);
        Log.Debug($"Successfully processed insert request.");
        return Ok(uploadFileResult);
    }

    /// <summary>
    /// Virtual, so a derived controller can supply the incoming file another way. If the
    /// X-File-Description header appears more than once, ToString joins its values with commas; if
    /// it is absent, the description stays null.
    /// </summary>
    protected virtual IncomingFileInfo GetIncomingFileInfo()
    {
        string? fileDescription = null;
        if (Request.Headers.TryGetValue("X-File-Description", out var descriptionHeader))
        {
            fileDescription = descriptionHeader.ToString();
        }

        // The stream is passed on unread, and the service consumes it during the awaited call.
        // Reading it here first would leave the service with less content.
        var wrappedStream = ThrottledStream.WrapStreamIfRequired(Request.Body);

        return new IncomingFileInfo(wrappedStream, Request.ContentType, fileDescription);
    }

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
}
