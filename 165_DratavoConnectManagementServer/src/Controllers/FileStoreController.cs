/*
 * Proxies file store operations through the management server under rate-limiting policy
 * FileStoreIo. Most actions pass the incoming Request unchanged to
 * IFileStoreClient.ForwardRequestAsync and rebuild the reply with
 * ControllerResponseHelper.CreateResponse, carrying the file store's status code back to the
 * caller. Local side effects run only after the forwarded call reports success: audit entries, and
 * for deletions the removal of firmware records through a fresh application DbContext.
 * UpdateFileInfo uses a typed client call instead of forwarding and then updates firmware metadata
 * in the local database. GetAllDependenciesOfFilesAsync never reaches the file store and answers
 * from the local database through IMsFileStoreService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Proxy WebApi controller to access file store webapp endoints.
    /// </summary>
    [EnableRateLimiting(nameof(Services.ApiRateLimit.ApiRateLimitHelper.FileStoreIo))]
    public class FileStoreController : BaseApiController
    {
        /// <summary>
        /// Serilog logger scoped to this controller type; UploadFileAsync uses it when it cannot
        /// read the uploaded file's name for the audit entry.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStoreController"/> class.
        /// </summary>
        /// <param name="fsClient">The file store client</param>
        /// <param name="auditLoggingService">The audit logging service</param>
        /// <param name="deviceFirmwareService">The device firmware service</param>
        /// <param name="msDbContextFactory">The database context factory</param>
        /// <param name="msFileStoreService">The MS file store service</param>
        public FileStoreController(IFileStoreClient fsClient, IAuditLoggingService auditLoggingService, IDeviceFirmwareService deviceFirmwareService, IMsDbContextFactory msDbContextFactory, IMsFileStoreService msFileStoreService)
        {
            // All five collaborators are injected and kept in read-only properties. The controller
            // holds no other state, so each request works only through these services.
            FsClient = fsClient;
            AuditLoggingService = auditLoggingService;
            DeviceFirmwareService = deviceFirmwareService;
            MsDbContextFactory = msDbContextFactory;
            MsFileStoreService = msFileStoreService;
        }

        /// <summary>
        /// Client that sends forwarded requests and typed calls to the file store web app.
        /// </summary>
        private IFileStoreClient FsClient { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        private IDeviceFirmwareService DeviceFirmwareService { get; }

        /// <summary>
        /// Factory for application database contexts. Every action that touches firmware or
        /// dependency data creates its own context through it and disposes it with await using.
        /// </summary>
        private IMsDbContextFactory MsDbContextFactory { get; }

        private IMsFileStoreService MsFileStoreService { get; }

        /// <summary>
        /// Forward api call to file store. Method uploads new certificate in the file store.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Create)]
        [Route("api/filestore/certificate/save-certificate")]
        [HttpPost]
        public async Task<IActionResult> UpdateServerCertificate()
        {
            // The upload body and headers travel inside the forwarded Request. The file store's
            // status code is copied into the reply, so a rejection there becomes the same status
            // here, and no audit entry is written for this endpoint.
            var fsResponse = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, fsResponse.StatusCode, fsResponse);
        }

        /// <summary>
        /// Forward api call to file store. Method downloads root certificate.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "The root certificate file in pem format")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "MS server url is not configured properly.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [AllowAnonymous]
        [Route("api/filestore/root-download")]
        [HttpGet]
        public async Task<IActionResult> DownloadRootCertificateFileAsync()
        {
            // The endpoint carries [AllowAnonymous], so the request is forwarded without a
            // ConnectAuthorize permission check on this controller.
            var fsResponse = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);
            if (fsResponse.IsSuccessStatusCode)
            {
                // The audit entry is written only on a 2xx reply, so a failed or rejected download
                // leaves no record.
                AuditLoggingService.FsRootDownloaded();
            }
            return ControllerResponseHelper.CreateResponse(Request, fsResponse.StatusCode, fsResponse);
        }

        /// <summary>
        /// Forward api call to file store. Method downloads a file.
        /// </summary>
        [ConnectAuthorize()]
        [Route("api/filestore/download/{token}/{*filePath}")]
        [HttpGet]
        public async Task<IActionResult> DownloadFileAsync([FromRoute] string token, [FromRoute] string? filePath = null)
        {
            // Both route values stay in the forwarded URL; the controller itself uses only the
            // token, and only for auditing.
            var fsResponse = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);
            if (fsResponse.IsSuccessStatusCode)
            {
                // The audit entry records the route token, not the file path, and only after the
                // file store reports success.
                AuditLoggingService.FsFileDownloaded(token);
            }
            return ControllerResponseHelper.CreateResponse(Request, fsResponse.StatusCode, fsResponse);
        }

        /// <summary>
        /// Forward api call to file store and gets the list of <see cref="FileStoreView"/>.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<FileStoreView>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize(
            PermissionTypes.FileModify, FunctionPermissions.Read,
            PermissionTypes.Administration, FunctionPermissions.Update)]
        [Route("api/filestore/files/info")]
        [HttpGet]
        public async Task<IActionResult> GetFileStoreViewList(
            [FromQuery] string query = null,
            [FromQuery] string sortProperty = "LastModified",
            [FromQuery] bool sortAsc = false,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100,
            [FromQuery] FileRemovalFilter removalFilter = FileRemovalFilter.ActiveAndRemoved,
            [FromQuery] FileStoreFilePurpose? filestoreFilePurpose = null,
            [FromQuery] bool provideDirectFileStoreUrl = false,
            [FromQuery] bool relativeDownloadUrl = false)
        {
            // The two URL flags are passed to the client separately from the forwarded Request.
            // The result is wrapped in an ObjectResult for MVC to serialize instead of being
            // passed through CreateResponse as in the other actions.
            return new ObjectResult(await FsClient.ForwardRequestAsync(Request, provideDirectFileStoreUrl, relativeDownloadUrl));
        }

        /// <summary>
        /// Forward api call to file store and gets the <see cref="FileStoreView"/>.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize()]
        [Route("api/filestore/files/info/{token}")]
        [HttpGet]
        public async Task<IActionResult> GetFileStoreView([FromRoute(Name = "token")] string token)
        {
            // Single-file lookup follows the same forward-and-copy-status path as the other simple
            // proxy actions.
            var httpResult = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, httpResult.StatusCode, httpResult);
        }

        /// <summary>
        /// Forward api call to file store and updates the file info.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
               [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Update)]
        [Route("api/filestore/files/info")]
        [HttpPut]
        public async Task<IActionResult> UpdateFileInfo([FromBody] FileMetadataUpdateRequest updateRequest)
        {
            // The file store is updated first through the typed client rather than by forwarding
            // Request. If this call throws, the firmware metadata and audit steps below never run.
            await FsClient.UpdateFileInfoAsync(default, updateRequest);
            // A new context is created for this request and disposed asynchronously when the
            // method returns, whatever the outcome of the steps below.
            await using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            // Firmware records matching the request's token are brought in line with the metadata
            // just written to the file store.
            await DeviceFirmwareService.UpdateFirmwareMetadataByTokenAsync(context, updateRequest);
            // Audited only after both updates complete without an exception.
            AuditLoggingService.FsFileRemovalUpdated(updateRequest);
            return Ok();
        }       

        /// <summary>
        /// Forward api call to file store. Method removes the file from FS store.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(bool))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Delete)]
        [Route("api/filestore/files/{token}")]
        [HttpDelete]
        public async Task<IActionResult> DeleteFile([FromRoute(Name = "token")] string token)        
        {                   
            // The delete is forwarded first; the local database is not touched until the file
            // store answers.
            var responseMessage = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);

            // Firmware rows are removed only after a successful delete. With a failure status they
            // stay in place, and that status is returned to the caller unchanged.
            if (responseMessage.IsSuccessStatusCode)
            {
                await using var context = MsDbContextFactory.CreateNewApplicationDbContext();
                // The single token is wrapped in a one-element array so the same multi-token
                // deletion and audit methods serve both delete endpoints.
                await DeviceFirmwareService.DeleteFirmwaresByFileTokensAsync(context, new[] { token });
                AuditLoggingService.FsFileDeleted(new[] { token });
            }
           
            return ControllerResponseHelper.CreateResponse(Request, responseMessage.StatusCode, responseMessage);
        }

        /// <summary>
        /// Forward api call to file store. Method removes the file from FS store.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(void))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Delete)]
        [Route("api/filestore/files/delete-multiple")]
        [HttpPost]
        public async Task<IActionResult> DeleteMultiple([FromBody] string[] fileTokens)
        {
            // The token array in the body is bound by MVC and the request is still forwarded as a
            // whole to the file store.
            var responseMessage = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);

            if (responseMessage.IsSuccessStatusCode)
            {
                await using var context = MsDbContextFactory.CreateNewApplicationDbContext();
                // The tokens bound from the body drive the local firmware deletion and the audit
                // entry, matching the set sent to the file store.
                await DeviceFirmwareService.DeleteFirmwaresByFileTokensAsync(context, fileTokens);
                AuditLoggingService.FsFileDeleted(fileTokens);
            }

            return ControllerResponseHelper.CreateResponse(Request, responseMessage.StatusCode, responseMessage);
        }

        /// <summary>
        /// Forward api call to file storem and upload a file.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Update)]
        [Route("api/filestore/upload")]
        [HttpPost]
        public async Task<IActionResult> UploadFileAsync(
            [FromQuery] FileStoreFilePurpose filePurpose = FileStoreFilePurpose.General,
            [FromQuery] bool overwrite = false,
            [FromQuery] bool userVisible = true,
            [FromQuery] bool encrypt = false,
            [FromQuery] DateTimeOffset? expiryDate = null,
            [FromQuery] DateTimeOffset? removalDate = null)
        {
            // The query flags reach the file store inside the forwarded Request.
            var responseMessage = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);

            if (responseMessage.IsSuccessStatusCode)
            {
                // Reading the file name is only for the audit entry. Any exception, including a
                // null result from deserialization, is logged, and the file store's response is
                // still returned to the caller.
                try
                {
                    // The success body is read as a string and deserialized with default
                    // System.Text.Json options into a FileStoreView to get the stored file's name.
                    var responseView = JsonSerializer.Deserialize<FileStoreView>(await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false));
                    AuditLoggingService.FsFileUploaded(responseView.Name);
                }
                catch (Exception exp)
                {
                    // Logged as an error, but the upload itself already succeeded, so the HTTP
                    // result is left unaffected.
                    Log.Error(exp, "Exception trying to read uploaded file name for audit logging purpose");
                }
            }
            return ControllerResponseHelper.CreateResponse(Request, responseMessage.StatusCode, responseMessage);
        }

        /// <summary>
        /// Forward api call to file storem and insert into a file.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Update)]
        [Route("api/filestore/insert/{token}")]
        [HttpPost]
        public async Task<IActionResult> InsertIntoFileAsync([FromRoute] string token, [FromQuery] long? contentOffset = null)
        {
            // The token and optional content offset travel in the forwarded URL; the controller
            // adds nothing to the request.
            var fsResponse = await FsClient.ForwardRequestAsync(Request).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, fsResponse.StatusCode, fsResponse);
        }

        /// <summary>
        /// Forward api call to file storem and gets the file count.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FileStoreTotalCount))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.UnprocessableEntity, typeof(ErrorView))]
        [ConnectAuthorize()]
        [Route("api/filestore/files/file-count")]
        [HttpGet]
        public async Task<IActionResult> GetFileCount()
        {
            // File count is a plain pass-through with the upstream status code preserved.
            var fsResponse = await FsClient.ForwardRequestAsync(Request);
            return ControllerResponseHelper.CreateResponse(Request, fsResponse.StatusCode, fsResponse);
        }


        /// <summary>
        /// Get all dependencies of files
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(EntityDependencyView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView))]
        [ConnectAuthorize(PermissionTypes.FileModify, FunctionPermissions.Delete)]
        [Route("api/filestore/files/get-all-dependencies")]
        [HttpPost]
        public async Task<IActionResult> GetAllDependenciesOfFilesAsync([FromBody] string[] fileTokens, [FromQuery] int take = 5)
        {
            // This action works only on the local database, so it opens its own context instead of
            // forwarding to the file store.
            await using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            // The service receives the body tokens and the take value, which defaults to 5 when
            // the query omits it, and builds an EntityDependencyView from them.
            var entityDependencyView = await MsFileStoreService.GetFileTokenDependencies(context, fileTokens, take);
            // Returned with status 200 whatever the dependency view contains.
            return Ok(entityDependencyView);
        }
    }
}
