using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using static Dratavo.IoT.ManagementServer.DataStructures.Permissions.FunctionPermissions;
using static Dratavo.IoT.ManagementServer.DataStructures.Permissions.PermissionTypes;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// Device Log Controller
    public class DeviceLogController : BaseApiController
    {
        /// <summary>
        /// Set once from the constructor and never reassigned; every action delegates its work to
        /// this service together with the inherited DatabaseContext.
        /// </summary>
        private IDataFromDeviceService DataFromDeviceService { get; }

        /// DeviceLogController constructor.
        public DeviceLogController(IDataFromDeviceService dataFromDeviceService)
        {
            // The service is supplied by dependency injection for each controller instance.
            DataFromDeviceService = dataFromDeviceService;
        }

        /// Get the device logs.
        /// <param name="deviceId">Input device id for which device logs are requested.</param>
        /// <param name="query">The query string</param>
        /// <param name="sortProperty">Property name used for sorting.</param>
        /// <param name="sortAsc">True to sort by ascending order or false to sort by descending order.</param>
        /// <param name="skip">Number of records to skip before retrieving.</param>
        /// <param name="take">Number of records to retrieve.</param>
        /// <param name="from">The start date.</param>
        /// <param name="to">The end date.</param>
        /// <returns>List of device logs.</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DataFromDeviceView>), Description = "On success, return list of device logs")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/device/{deviceId:int}")]
        [HttpGet]
        [ConnectAuthorize(Devices, ViewDeviceDetail)]
        public async Task<IActionResult> GetDeviceLogsAsync([FromRoute(Name = "deviceId")] int deviceId, [FromQuery] string query = null,
            [FromQuery] string sortProperty = null, [FromQuery] bool sortAsc = true, [FromQuery] int skip = 0, [FromQuery] int take = 100,
            [FromQuery] DateTimeOffset? from = null, [FromQuery] DateTimeOffset? to = null)
        {
            // Paging, sorting, search and the optional date range are all applied by the service;
            // a null from or to is passed through as is, and take defaults to 100 when omitted.
            var dataFromDevice = await DataFromDeviceService.GetAsync(DatabaseContext, deviceId, query, sortProperty, sortAsc, skip, take, from, to)
                .ConfigureAwait(false);
            // Only the current page of items goes in the body; the total is carried separately in
            // a header.
            var result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, dataFromDevice.Items);
            // The page holds at most take items, so clients read the full match count from this
            // header to drive paging; it must be set before the response is sent.
            Response.Headers.Add("total-count", dataFromDevice.TotalCount.ToString());
            return result;
        }

        /// Delete log files.
        /// <param name="deviceLogId">Device's log path to be deleted.</param>
        /// <returns>Http response, with OK status for success.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Incorrect input")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/{deviceLogId:int}")]
        [HttpDelete]
        [ConnectAuthorize(Devices, Remove)]
        public async Task<IActionResult> DeleteDeviceLogAsync([FromRoute(Name = "deviceLogId")] int deviceLogId)
        {
            // The route only accepts an integer id; a non-integer segment fails route matching
            // before this action runs.
            await DataFromDeviceService.DeleteAsync(DatabaseContext, deviceLogId).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK);
        }

        /// Delete logs by device id and optional date and time
        /// <param name="deviceId">Specified device</param>
        /// <param name="dateTimeBoundary">DateTime boundary, to delete log. It is optional parameter.</param>
        /// <returns>Ok message with the empty result.</returns>
        [Route("api/device-logs/device/{deviceId:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ErrorView), Description = "On success, deletes logs that belong to the device with id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpDelete]
        [ConnectAuthorize(Devices, Remove)]
        public async Task<IActionResult> DeleteDeviceLogsByDeviceIdAsync(
            [FromRoute(Name = "deviceId")] int deviceId, [FromQuery] DateTimeOffset? dateTimeBoundary = null)
        {
            // A null boundary is passed through unchanged, so how much is deleted without a date
            // is decided by the service, not here.
            await DataFromDeviceService.DeleteByDeviceIdAsync(DatabaseContext, deviceId, dateTimeBoundary).ConfigureAwait(false);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK);
        }

        /// Email a device log.
        /// <param name="emailDataFromDeviceView">Data for email a log file.</param>
        /// <returns>Success or error messages.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/device-logs/email")]
        [ConnectAuthorize(Devices, ViewDeviceDetail)]
        [HttpPost]
        public async Task<IActionResult> EmailDeviceLogs([FromBody] EmailDataFromDeviceView emailDataFromDeviceView)
        {
            // Unlike the other actions this await omits ConfigureAwait(false), so the continuation
            // resumes on the captured context if one exists.
            await DataFromDeviceService.EmailFileFromFileStoreAsync(DatabaseContext, emailDataFromDeviceView);
            return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK);
        }
    }
}
