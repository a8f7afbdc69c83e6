/*
 * Exposes HTTP endpoints for uploading, editing and querying device firmware records. Each action
 * hands its bound input and the inherited DatabaseContext to IDeviceFirmwareService, then returns
 * the service result as a 200 response. Upload and metadata edits carry ConnectAuthorize with the
 * DevicesFirmwares Update permission, while every lookup carries the Read permission. The
 * controller holds no state beyond the injected service, so the order in which actions are called
 * does not matter here. The SwaggerResponse attributes are metadata for the NSwag-generated
 * OpenAPI document and do not change what the actions return.
 */
using System.Net;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services.DeviceFirmware;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

namespace Dratavo.IoT.ManagementServer.Controllers;

public class DeviceFirmwareController : BaseApiController
{
    /// <summary>
    /// Set once by constructor injection and read by every action, which pair it with
    /// DatabaseContext on each call.
    /// </summary>
    private IDeviceFirmwareService DeviceFirmwareService { get; }

    public DeviceFirmwareController(IDeviceFirmwareService deviceFirmwareService)
    {
        DeviceFirmwareService = deviceFirmwareService;
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return the uploaded firmware")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Update)]
    [Route("api/device-firmware/upload")]
    [HttpPost]
    public async Task<IActionResult> UploadFirmware([FromForm] FirmwareFileUploadView uploadView)
    {
        // No checks are made here: the form-bound upload view is passed on as received, and
        // whatever the service returns is serialized as the 200 body.
        var result = await DeviceFirmwareService.UploadFirmwareAsync(DatabaseContext, uploadView);
        return Ok(result);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(FirmwareFileView), Description = "On success, return the uploaded firmware")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Update)]
    [Route("api/device-firmware/{id:int}")]
    [HttpPost]
    public async Task<IActionResult> EditFirmwareMetadata([FromRoute] int id, [FromBody] FirmwareMetadataUpdateView updateView)
    {
        // The int route constraint keeps a path such as api/device-firmware/abc from matching this
        // action, so id is always an integer, while the JSON body supplies the new metadata.
        var result = await DeviceFirmwareService.UpdateFirmwareMetadataAsync(DatabaseContext, id, updateView);
        return Ok(result);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Read)]
    [Route("api/device-firmwares")]
    [HttpGet]
    public async Task<IActionResult> GetFirmwareViews([FromQuery] FirmwareItemsQuery itemsQuery)
    {
        var result = await DeviceFirmwareService.GetFirmwareViewsAsync(DatabaseContext, itemsQuery);
        // The service result carries both a count and items. The count goes out in the total-count
        // header and only Items form the body, so a client reading just the body never sees the
        // count. For example, a TotalCount of 42 is sent as the header value "42".
        Response.Headers.Add("total-count", result.TotalCount.ToString());
        return Ok(result.Items);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(FirmwareFileView), Description = "On success, return firmware")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Read)]
    [Route("api/device-firmwares/find-by-token")]
    [HttpGet]
    public async Task<IActionResult> FindFirmwareViewByToken([FromQuery] string token)
    {
        // The token is read from the query string and forwarded as is, and the service result is
        // returned unchanged.
        var result = await DeviceFirmwareService.FindFirmwareViewByTokenAsync(DatabaseContext, token);
        return Ok(result);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Read)]
    [Route("api/device-firmwares/type/{deviceTypeId:int}")]
    [HttpGet]
    public async Task<IActionResult> GetFirmwareViewForDeviceType([FromRoute] int deviceTypeId)
    {
        // This action matches only when the deviceTypeId segment is an integer, and it returns the
        // service result for that device type unchanged.
        var result = await DeviceFirmwareService.GetFirmwareViewsByDeviceTypeAsync(DatabaseContext, deviceTypeId);
        return Ok(result);
    }

    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<FirmwareFileView>), Description = "On success, return firmwares")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.DevicesFirmwares, FunctionPermissions.Read)]
    [Route("api/device-firmwares/check-device/{deviceId:int}")]
    [HttpGet]
    public async Task<IActionResult> GetNewerFirmwaresForDevice([FromRoute] int deviceId)
    {
        // The device id is the only input, and deciding which firmwares count as newer is left to
        // the service, whose result is returned as the body.
        var result = await DeviceFirmwareService.GetNewerFirmwaresForDeviceAsync(DatabaseContext, deviceId);
        return Ok(result);
    }
}
