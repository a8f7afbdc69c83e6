/*
 * Exposes authenticated endpoints under files for listing, reading, updating, deleting and
 * counting stored file entries. Each action forwards its bound input to IFileService and wraps the
 * outcome in a 200 response; the controller holds no state beyond that service. Paged results are
 * split across the response: the requested page goes in the body, and the number of all matching
 * entries goes in a total-count header.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.FileStoreService.DataAccess.Models;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Options;
using Dratavo.Connect.FileStoreService.Pagination;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Controllers;

[Authorize]
[ApiController]
[Route("files")]
[FileUrlOverride]
public class FileInfoController : FsControllerBase
{
    public FileInfoController(IFileService fileService)
    {
        FileService = fileService;
    }

    private IFileService FileService { get; }

    [HttpGet("info")]
    public async Task<IActionResult> GetFileStoreViewList([FromQuery] FileStoreItemsQuery itemsQuery)
    {
        // Clients need the header to know how many pages exist, because the body carries only the
        // items of the requested page.
        PaginatedItems<FileStoreView> paginatedItems = await FileService.GetFileStoreViewListAsync(itemsQuery);
        Response.Headers.Add("total-count", paginatedItems.TotalCount.ToString());

        return Ok(paginatedItems.Items);
    }

    /// <summary>
    /// The route is files/info/{token}. checkCertificate is passed to the service unchanged.
    /// </summary>
    [HttpGet("info/{token}")]
    public async Task<IActionResult> GetFileStoreView(
        [FromRoute] string token,
        [FromQuery] bool checkCertificate = false,
        [FromQuery] FileStoreFilePurpose filePurpose = default
    )
    {
        IFileStoreView fileStoreView = await FileService.GetFileStoreViewByTokenAsync(token, checkCertificate);
        return Ok(fileStoreView);
    }

    /// <summary>
    /// Update endpoints return an empty 200 once the service call completes. What counts as invalid
    /// input is decided inside the service.
    /// </summary>
    [HttpPut("info")]
    public async Task<IActionResult> UpdateFileInfo([FromBody] FileMetadataUpdateRequest updateRequest)
    {
        await FileService.UpdateFileMetadataAsync(updateRequest);
        return Ok();
    }

    /// <summary>
    /// The route files/info/removal applies one removal update to several files in a single
    /// request.
    /// </summary>
    [HttpPut("info/removal")]
    public async Task<IActionResult> UpdateRemovalMultipleFiles([FromBody] FileListRemovalUpdateRequest updateRequest)
    {
        await FileService.UpdateRemovalMultipleFilesAsync(updateRequest);
        return Ok();
    }

    /// <summary>
    /// Deleting one file uses DELETE on files/{token}, while several tokens are sent in a POST body
    /// to files/delete-multiple.
    /// </summary>
    [HttpDelete("{token}")]
    public async Task<IActionResult> DeleteFile([FromRoute(Name = "token")] string token)
    {
        await FileService.DeleteFileAsync(token);
        return Ok();
    }

    [HttpPost("delete-multiple")]
    public async Task<IActionResult> DeleteMultiple(
        [FromBody] string[] tokens,
        [FromQuery(Name = "filePurpose")] FileStoreFilePurpose filePurpose = default
    )
    {
        await FileService.DeleteMultipleAsync(tokens);
        return Ok();
    }

    [HttpGet("file-count")]
    public async Task<IActionResult> GetFileCount()
    {
        FileStoreTotalCount fileStoreTotalCount = await FileService.GetFileCountAsync();
        return Ok(fileStoreTotalCount);
    }
}
