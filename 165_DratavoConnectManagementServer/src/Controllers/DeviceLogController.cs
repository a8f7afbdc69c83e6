using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Routes for listing, deleting and e-mailing device logs. Each action checks a
    /// ManagementServer permission and hands its work to IDataFromDeviceService, using the
    /// DatabaseContext inherited from BaseApiController.
    /// </summary>
    public class DeviceLogController : BaseApiController
    {
        /// <summary>
        /// Set once by dependency injection in the constructor and never reassigned.
        /// </summary>
        private IDataFromDeviceService DataFromDeviceService { get; }

        public DeviceLogController(IDataFromDeviceService dataFromDeviceService)
        {
            DataFromDeviceService = dataFromDeviceService;
        }

        /// <summary>
        /// Gets a list of data from device logs response.
        /// </summary>
        /// <param name="deviceId">Unique device ID.</param>
        /// <param name="query">The filters to apply to the filtering.</param>
        /// <param name="sortProperty">Combination of property/sortAsc to sort by.</param>
        /// <param name="sortAsc">Indicates whether sorting is ascending or descending.</param>
        /// <param name="skip">The zero-based index that denotes the start of page.</param>
        /// <param name="take">The total number of records to retrieve.</param>
        /// <param name="from">Starting date of requested logs.</param>
        /// <param name="to">Ending date of requested logs.</param>
        /// <returns>The list of last message responses.</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DataFromDeviceView>), Description = "On success, return list of device logs")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/device/{deviceId:int}")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        public async Task<IActionResult> GetDeviceLogsAsync([FromRoute(Name = "deviceId")] int deviceId, [FromQuery] string query = null, [FromQuery] string sortProperty = null,
                                                            [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100, [FromQuery] DateTimeOffset? from = null,
                                                            [FromQuery] DateTimeOffset? to = null)
        {
            // Paging, sorting, filter and date-range arguments are passed through unchanged and
            // unvalidated. With no query string this is skip 0, take 100, no filter, no sort
            // property, ascending, and no date bounds, so any range rules live in the service.
            var result = await DataFromDeviceService.GetAsync(DatabaseContext, deviceId, query, sortProperty, sortAsc, skip, take, from, to).ConfigureAwait(false);

            var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
            // The header is written straight onto the current response, so it is sent with the
            // body built just above. IHeaderDictionary.Add throws if "total-count" is already set
            // on this response, so nothing earlier in the pipeline may add it.
            Response.Headers.Add("total-count", result.TotalCount.ToString());
            return response;
        }

        /// <summary>
        /// Deletes a device log and all properties in the data from device collection.
        /// </summary>
        /// <param name="deviceLogId">The device log id to delete.</param>
        /// <returns>A response that indicates success or not.</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/{deviceLogId:int}")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteDeviceLogAsync([FromRoute(Name = "deviceLogId")] int deviceLogId)
        {
            // The response is OK with an empty body once the service call returns. Any not-found
            // or bad-input outcome has to come from the service, since nothing here inspects the
            // id.
            await DataFromDeviceService.DeleteAsync(DatabaseContext, deviceLogId).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, null);
        }

        /// <summary>
        /// Deletes device logs for a given device and all properties in the data from device collection.
        /// </summary>
        /// <param name="deviceId">Unique device ID.</param>
        /// <returns>A response that indicates success or not.</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ErrorView), Description = "On success, deletes logs that belong to the device with id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/device/{deviceId:int}")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteDeviceLogsByDeviceIdAsync([FromRoute(Name = "deviceId")] int deviceId, [FromQuery] DateTimeOffset? dateTimeBoundary = null)
        {
            // A missing dateTimeBoundary reaches the service as null, and the service decides
            // which logs that covers. The response is OK with an empty body either way.
            await DataFromDeviceService.DeleteByDeviceIdAsync(DatabaseContext, deviceId, dateTimeBoundary).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, null);
        }

        /// <summary>
        /// Email the device log.
        /// </summary>
        /// <param name="emailDataFromDeviceView">A view including data from device, console email, the sending device stub name and the file id.</param>
        /// <returns>A response that indicates success or not.</returns>
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/email")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        public async Task<IActionResult> EmailDeviceLogs([FromBody] EmailDataFromDeviceView emailDataFromDeviceView)
        {
            // E-mailing only requires Read permission, the same as listing logs. The body view is
            // passed as bound, with no null or model-state check here.
            await DataFromDeviceService.EmailFileFromFileStoreAsync(DatabaseContext, emailDataFromDeviceView);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, null);
        }
    }
}
