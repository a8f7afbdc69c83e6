/*
 * Exposes HTTP endpoints for device firmware files, as a thin layer over the injected firmware
 * service. Each action binds its input from the form, body, route or query string. It forwards
 * that input together with the DatabaseContext inherited from BaseApiController to one service
 * method, and returns the service result as a 200 response. Write actions (upload, metadata edit)
 * require the Devices Update permission and read actions require Devices Read, through the
 * ConnectAuthorize attribute. No action catches exceptions, so any non-200 status listed in the
 * Swagger attributes has to come from the service or the request pipeline.
 */
using Asp.Versioning;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.DeviceFirmware;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Controller for device firmware operations.
    /// </summary>
    public class DeviceFirmwareController : BaseApiController
    {
        /// <summary>
        /// Assigned once in the constructor and read-only afterwards; every action on this
        /// controller calls through this single instance.
        /// </summary>
        private IDeviceFirmwareService DeviceFirmwareService { get; }

        /// <summary>
        /// The service is supplied by whoever constructs the controller, typically the ASP.NET Core
        /// container, so the controller holds no firmware logic itself.
        /// </summary>
        public DeviceFirmwareController(IDeviceFirmwareService deviceFirmwareService)
        {
            DeviceFirmwareService = deviceFirmwareService;
        }

        /// <summary>
        /// Upload firmware file.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return the uploaded firmware")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
        [Route("api/device-firmware/upload")]
        [HttpPost]
        public async Task<IActionResult> UploadFirmware([FromForm] FirmwareFileUploadView uploadView)
        {
            // The upload is bound from form fields, which allows a multipart request carrying the
            // file. Validation and storage happen in the service against the passed
            // DatabaseContext.
            var view = await DeviceFirmwareService.UploadFirmwareAsync(DatabaseContext, uploadView);
            return Ok(view);
        }

        /// <summary>
        /// Edit firmware metadata fields (version, hardware version, flash files).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FirmwareFileView), Description = "On success, return the uploaded firmware")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
        [Route("api/device-firmware/{id:int}")]
        [HttpPost]
        public async Task<IActionResult> EditFirmwareMetadata([FromRoute] int id, [FromBody] FirmwareMetadataUpdateView updateView)
        {
            // The {id:int} constraint means a non-integer id does not match this route at all, so
            // it never reaches the service. The metadata changes arrive as a body payload on a
            // POST rather than a PUT or PATCH.
            var view = await DeviceFirmwareService.UpdateFirmwareMetadataAsync(DatabaseContext, id, updateView);
            return Ok(view);
        }

        /// <summary>
        /// Get all firmware files (paginated).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [Route("api/device-firmwares")]
        [HttpGet]
        public async Task<IActionResult> GetFirmwareViews([FromQuery] FirmwareItemsQuery itemsQuery)
        {
            // The query object carries the paging and filter options, and the service returns both
            // the items of the requested page and the total number of matches.
            var firmwaresPage = await DeviceFirmwareService.GetFirmwareViewsAsync(DatabaseContext, itemsQuery);
            // The total is sent in the total-count header because the body holds only the current
            // page. For example, if the service reports a total of 57 and returns 20 items, the
            // header reads 57 and the body holds 20 entries.
            Response.Headers.Add("total-count", firmwaresPage.TotalCount.ToString());
            return Ok(firmwaresPage.Items);
        }

        /// <summary>
        /// Find firmware file by token.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(FirmwareFileView), Description = "On success, return firmware")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [Route("api/device-firmwares/find-by-token")]
        [HttpGet]
        public async Task<IActionResult> FindFirmwareViewByToken([FromQuery] string token)
        {
            // The token comes from the query string. Any lookup failure, such as a token that
            // matches no firmware, is left to the service, since the result is returned here
            // unchecked.
            var view = await DeviceFirmwareService.FindFirmwareViewByTokenAsync(DatabaseContext, token);
            return Ok(view);
        }

        /// <summary>
        /// Get all firmware files matching device type.  
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [Route("api/device-firmwares/type/{deviceTypeId:int}")]
        [HttpGet]
        public async Task<IActionResult> GetFirmwareViewForDeviceType([FromRoute] int deviceTypeId)
        {
            // The int constraint on deviceTypeId keeps non-numeric segments from matching. The
            // service filters the firmware files by that device type, and its result is returned
            // as is.
            var view = await DeviceFirmwareService.GetFirmwareViewsByDeviceTypeAsync(DatabaseContext, deviceTypeId);
            return Ok(view);
        }

        /// <summary>
        /// Get all firmware files matching device type, which are newer than current device version.  
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        [Route("api/device-firmwares/check-device/{deviceId:int}")]
        [HttpGet]
        public async Task<IActionResult> GetNewerFirmwaresForDevice([FromRoute] int deviceId)
        {
            // Only the device id is passed on. Reading the device's current firmware version and
            // deciding which files are newer both happen inside the service.
            var view = await DeviceFirmwareService.GetNewerFirmwaresForDeviceAsync(DatabaseContext, deviceId);
            return Ok(view);
        }
    }
}
