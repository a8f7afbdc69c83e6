namespace Dratavo.Connect.ManagementServer.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    using Asp.Versioning;

    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;

    using NJsonSchema;

    using NSwag.Annotations;

    using Serilog;

    using Dratavo.Connect.Common.Extensions;
    using Dratavo.Connect.ManagementServer.DataStructures;
    using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
    using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
    using Dratavo.Connect.ManagementServer.DataStructures.Settings;
    using Dratavo.Connect.ManagementServer.Database;
    using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
    using Dratavo.Connect.ManagementServer.Filters;
    using Dratavo.Connect.ManagementServer.Services;
    using Dratavo.Connect.ManagementServer.Services.Actions;
    using Dratavo.Connect.ManagementServer.Services.Database;
    using Dratavo.Connect.ManagementServer.Services.DeviceViews;
    using Dratavo.Connect.ManagementServer.Services.DevicesRemoteControl;
    using Dratavo.Connect.ManagementServer.Services.DocGeneration;
    using Dratavo.Connect.ManagementServer.Utilities;
    using Dratavo.Connect.ManagementServer.WebEntities;
    using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
    using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Cards;
    using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
    using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;

    /// <summary>
    /// Controller for managing device.
    /// </summary>
    public class DevicesController : BaseApiController
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates a new instance of DevicesController model.
        /// </summary>
        /// <param name="deviceApprovalService">Device approval service.</param>
        /// <param name="devicesService">Device service.</param>
        /// <param name="deviceViewService">Device view service.</param>
        /// <param name="actionRulesService">Action rules service.</param>
        /// <param name="deviceGroupService">Device group service</param>
        /// <param name="actionFiringService">Action firing service</param>
        /// <param name="reportGenerator">Device report generator</param>
        /// <param name="settingsDatabaseService">Settings database service</param>
        /// <param name="securityService">Security service</param>
        /// <param name="deviceRemoteControlService">Device remote control pa service.</param>
        /// <param name="auditLoggingService">Audit logging service.</param>
        public DevicesController(
            IDeviceApprovalService deviceApprovalService,
            IDevicesService devicesService,
            IDeviceViewService deviceViewService,
            IActionRulesService actionRulesService,
            IDeviceGroupService deviceGroupService,
            IActionFiringService actionFiringService,
            IReportGenerator reportGenerator,
            ISettingsDatabaseService settingsDatabaseService,
            ISecurityService securityService,
            IDeviceRemoteControlService deviceRemoteControlService,
            IAuditLoggingService auditLoggingService)
        {
            this.DeviceApprovalService = deviceApprovalService;
            this.DevicesService = devicesService;
            this.DeviceViewService = deviceViewService;
            this.ActionRulesService = actionRulesService;
            this.DeviceGroupService = deviceGroupService;
            this.ActionFiringService = actionFiringService;
            this.ReportGenerator = reportGenerator;
            this.SettingsDatabaseService = settingsDatabaseService;
            this.SecurityService = securityService;
            this.DeviceRemoteControlService = deviceRemoteControlService;
            this.AuditLoggingService = auditLoggingService;
        }

        /// <summary>
        /// Gets Device approval service.
        /// </summary>
        private IDeviceApprovalService DeviceApprovalService { get; }

        /// <summary>
        /// Gets Device service.
        /// </summary>
        private IDevicesService DevicesService { get; }

        /// <summary>
        /// Gets Device view service.
        /// </summary>
        private IDeviceViewService DeviceViewService { get; }

        /// <summary>
        /// Gets Action rules service.
        /// </summary>
        private IActionRulesService ActionRulesService { get; }

        /// <summary>
        /// Gets Device group service.
        /// </summary>
        private IDeviceGroupService DeviceGroupService { get; }

        /// <summary>
        /// Gets Action firing service.
        /// </summary>
        private IActionFiringService ActionFiringService { get; }

        /// <summary>
        /// Gets Device report generator.
        /// </summary>
        private IReportGenerator ReportGenerator { get; }

        /// <summary>
        /// Gets Settings database service.
        /// </summary>
        private ISettingsDatabaseService SettingsDatabaseService { get; }

        /// <summary>
        /// Gets Security service.
        /// </summary>
        private ISecurityService SecurityService { get; }

        /// <summary>
        /// Gets Device remote control pa service.
        /// </summary>
        private IDeviceRemoteControlService DeviceRemoteControlService { get; }

        /// <summary>
        /// Gets Audit logging service.
        /// </summary>
        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Gets available actions for device.
        /// </summary>
        /// <param name="deviceId">The id of the device to get actions for.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <param name="showForUnenrolledDevices">Determines if this code should display actions on unenrolled devices.</param> 
        /// <response code="200">On success, return device actions</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/actions")]
        [Route("api/v1/devices/{deviceId:int}/actions")]
        [PublicApiMethod(null)]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionFormView>), Description = "On success, return device actions")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDeviceActions(
            [FromRoute(Name = "deviceId")] int deviceId,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true,
            [FromQuery(Name = "showForUnenrolledDevices")] bool showForUnenrolledDevices = false)
        {
            var actionViews = await this.ActionRulesService.GetDeviceActions(this.DatabaseContext, deviceId, evaluateHideCondition, showForUnenrolledDevices);

            return this.Ok(actionViews);
        }

        /// <summary>
        /// Gets device action by action id.
        /// </summary>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="actionId">The action id.</param>
        /// <response code="200">On success, return device actions</response>
        /// <response code="403">User does not have permission to access the device action directly.</response>
        /// <response code="404">Invalid device or action ids.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/actions/{actionId}")]
        [Route("api/v1/devices/{deviceId:int}/actions/{actionId}")]
        [PublicApiMethod(null)]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ActionFormView), Description = "On success, return device actions")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to access the device action directly.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device or action ids.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDeviceAction(
            [FromRoute(Name = "deviceId")] int deviceId,
            [FromRoute(Name = "actionId")] string actionId)
        {
            var actionViews = await this.ActionRulesService.GetDeviceAction(this.DatabaseContext, deviceId, actionId);

            return this.Ok(actionViews);
        }

        /// <summary>
        /// Executes specific device actions on multiple devices.
        /// </summary>
        /// <param name="devicesActionExecutionView">The model with device ids and actions.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="403">User does not have permission to execute the device action.</response>
        /// <response code="404">Invalid device ids.</response>
        /// <response code="400">Null input action.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/actions")]
        [Route("api/v1/devices/actions")]
        [PublicApiMethod(null)]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to execute the device action.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null input action.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        public async Task<IActionResult> ExecuteDeviceActionAsync([FromBody] DevicesActionExecutionView devicesActionExecutionView)
        {
            // Null-conditional access lets a missing body or missing device list reach the firing
            // service as nulls. The documented 400 for a null input action comes from that
            // service, not from this method. The caller's user id and permissions are passed so
            // the service can check each action.
            await this.ActionFiringService.FireDeviceActionFromUIAsync(this.DatabaseContext, devicesActionExecutionView?.DeviceIds?.ToArray(), devicesActionExecutionView?.InputAction, this.TokenUser.UserId, this.TokenUser.Permissions);

            return this.Ok();
        }

        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <param name="includeDeleted">If true returns a deleted device.</param>
        /// <param name="groupIds">Get devices from specific groups.</param>
        /// <param name="deviceTypeIds">Get devices with specific device type.</param>
        /// <param name="includeSubGroups">If true also get devices from subgroups.</param>
        /// <param name="query">Text to match against all values of a device in plain text.</param>
        /// <param name="sortProperty">Sort devices by selected device property.</param>
        /// <param name="sortAsc">Sort device ascending.</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <param name="deviceStateProperties">Get Device state properties with the selected property ids.</param>
        /// <param name="cancellationToken">Graceful cancellation token.</param>
        /// <response code="200">On success, return devices</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices")]
        [Obsolete("GET api is deprecated, always use POST")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceView>), Description = "On success, return devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDevices(
            [FromQuery] bool? includeDeleted = null,
            [FromQuery] int[] groupIds = null,
            [FromQuery] int[] deviceTypeIds = null,
            [FromQuery] bool includeSubGroups = false,
            [FromQuery] string query = null,
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true,
            [FromQuery] string[] deviceStateProperties = null,
            CancellationToken cancellationToken = default)
        {
            // The GET form passes includeDeleted as a nullable value, so leaving it out lets the
            // service apply its own default. The POST form turns a missing value into false.
            var result = await this.DevicesService.GetDevices(
                this.DatabaseContext,
                this.TokenUser.UserId,
                includeDeleted,
                groupIds,
                deviceTypeIds,
                includeSubGroups,
                query,
                sortProperty,
                sortAsc,
                skip,
                take,
                evaluateHideCondition,
                deviceStateProperties,
                true,
                cancellationToken);

            var response = ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, result.Items);
            // total-count is the number of all matching devices, not the size of this page. For
            // example, with skip=100 and take=100 over 250 matches, the body holds 100 devices and
            // the header is 250.
            this.Response.Headers.Add("total-count", result.TotalCount.ToString());
            // If the client cancelled while the query ran, this throws instead of returning a
            // response that nobody will read. The check comes after the headers are built, so a
            // cancelled call never returns a partly built result.
            cancellationToken.ThrowIfCancellationRequested();
            return response;
        }

        /// <summary>
        /// Gets all devices as POST.
        /// </summary>
        /// <param name="deviceQueryView">Request filters.</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <param name="cancellationToken">Graceful cancellation token.</param>
        /// <response code="200">On success, return devices</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices")]
        [Route("api/v1/devices")]
        [PublicApiMethod(null)]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceView>), Description = "On success, return devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDevicesAsPost(
            [FromBody] DeviceQueryView deviceQueryView,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true,
            CancellationToken cancellationToken = default)
        {
            // A null body is allowed here. Every filter falls back: includeDeleted and
            // includeSubGroups become false, sortAsc becomes true, and the rest are passed as
            // null.
            var (result, deviceTypeIds) = await this.DevicesService.GetDevicesAsync(
                this.DatabaseContext,
                this.TokenUser.UserId,
                deviceQueryView?.IncludeDeleted ?? false,
                deviceQueryView?.GroupIds,
                deviceQueryView?.DeviceTypeIds,
                deviceQueryView?.IncludeSubGroups ?? false,
                deviceQueryView?.Query,
                deviceQueryView?.SortProperty,
                deviceQueryView?.SortAsc ?? true,
                skip,
                take,
                evaluateHideCondition,
                deviceQueryView?.DeviceStatePropIds,
                true,
                cancellationToken);

            var response = ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, result.Items);
            this.Response.Headers.Add("total-count", result.TotalCount.ToString());
            // The device types of the matching devices are sent as a bracketed, comma-separated
            // list. For example, types 3 and 7 give "[3,7]", and no types give "[]".
            this.Response.Headers.Add("device-type-ids", "[" + string.Join(',', deviceTypeIds) + "]");
            cancellationToken.ThrowIfCancellationRequested();
            return response;
        }

        /// <summary>
        /// Gets csv for devices.
        /// </summary>
        /// <param name="deviceQueryView">Device query view.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <param name="docType">DocType.</param>
        /// <response code="200">On success, return download csv or pdf or excel file</response>
        /// <response code="400">Invalid query parameter.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/doc")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return download csv or pdf or excel file")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameter.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDevicesDoc(
            [FromBody] DeviceQueryView deviceQueryView,
            [FromQuery] DocType docType = DocType.CSV,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true)
        {
            // Unlike the paged endpoints, this call starts at 0 and passes null for take, so the
            // export is not cut to a page size. The body is dereferenced without null checks, so a
            // request without a body cannot get past this call.
            var (paginatedDevices, _) =
                await
                this.DevicesService.GetDevicesAsync(
                    this.DatabaseContext,
                    this.TokenUser.UserId,
                    deviceQueryView.IncludeDeleted ?? false,
                    deviceQueryView.GroupIds,
                    deviceQueryView.DeviceTypeIds,
                    deviceQueryView.IncludeSubGroups ?? false,
                    deviceQueryView.Query,
                    deviceQueryView.SortProperty,
                    deviceQueryView.SortAsc,
                    0,
                    null,
                    evaluateHideCondition,
                    deviceQueryView.DeviceStatePropIds);
            var deviceViews = paginatedDevices.Items;

            var measurementSystemConfig =
                this.SettingsDatabaseService.FindSettingByName<MeasurementSystemConfig>(
                    this.DatabaseContext,
                    nameof(MeasurementSystemConfig));

            var preferredMeasurementSystem = this.SecurityService.GetUserPreferredMeasurementSystem(
                this.DatabaseContext,
                this.TokenUser.UserId);

            // The report generator is loaded with the data before any format is chosen. Every
            // branch below reads from this same state, so SetData must stay ahead of them.
            this.ReportGenerator.SetData(
                measurementSystemConfig,
                preferredMeasurementSystem,
                deviceViews,
                deviceQueryView.IncludedNoIndexPropertyIds.ToList(),
                deviceQueryView.UtcOffset);

            // The export is audited before the file is built. A call that later fails in
            // generation, or that names an unknown document type, is still recorded. Device names
            // are de-duplicated, so two devices with the same name log that name once.
            this.AuditLoggingService.DeviceDataExported(docType, deviceViews.Select(x => x.Name).Distinct());

            if (docType == DocType.CSV)
            {
                var csvReport = this.ReportGenerator.GetCSVReport();
                var csvReportBytes = Encoding.UTF8.GetBytes(csvReport);
                return this.File(csvReportBytes, "application/octet-stream", "Devices.csv");
            }

            if (docType == DocType.PDF)
            {
                var pdfReportStream = this.ReportGenerator.GetPDFReport();
                // The PDF stream is rewound so the file result reads it from the first byte.
                // Without this, a stream left positioned at its end would produce an empty
                // download.
                pdfReportStream.Seek(0, SeekOrigin.Begin);
                return this.File(pdfReportStream, "application/octet-stream", "Devices.pdf");
            }

            if (docType == DocType.Excel)
            {
                // User preferences are read now, while the database context is in scope, because
                // the Excel callback runs later when the response body is written.
                var userPreferences = this.SecurityService.GetUserPreferences(this.DatabaseContext, this.TokenUser.UserId);
                // The Excel workbook is written straight into the response stream through a
                // callback rather than built in memory first. Errors raised inside the callback
                // happen after the response has started.
                return new FileStreamCallbackResult(
                    "application/vnd.ms-excel",
                    "Devices.xlsx",
                    stream => this.ReportGenerator.WriteExcelReport(stream, userPreferences, "Devices"));
            }

            // Only Csv, Pdf and Excel are handled. Any other DocType value ends here as an
            // out-of-range argument error.
            throw new InvalidArgumentException(ErrorCode.InvalidDocumentType, "Invalid document type");
        }

        /// <summary>
        /// Gets all devices where device Id IN (deviceIds).
        /// </summary>
        /// <param name="deviceIds">Device Ids.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <param name="filterOutInaccessibleDevices">Only return devices the user is able to access.</param>
        /// <param name="deviceStatePropIds">The device state prop Ids to return as part of the Device View Attributes property</param>
        /// <response code="200">On success, return Device</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/info")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceView>), Description = "On success, return Device")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDevicesInfo(
            [FromBody] int[] deviceIds,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true,
            bool filterOutInaccessibleDevices = false,
            IReadOnlyList<string> deviceStatePropIds = null)
        {
            // The group membership of the requested devices is looked up first and handed to the
            // service. The same pattern is used in GetAllDevicesInfo.
            var deviceInDeviceGroups = this.DevicesService.GetDeviceInDeviceGroups(this.DatabaseContext, deviceIds);
            var result = await this.DevicesService.GetDevices(
                                 this.DatabaseContext,
                                 deviceIds,
                                 deviceInDeviceGroups,
                                 evaluateHideCondition,
                                 filterOutInaccessibleDevices,
                                 deviceStatePropIds);

            return this.Ok(result);
        }

        /// <summary>
        /// Update device with operator.
        /// </summary>
        /// <param name="deviceId">The id of the device to update.</param>
        /// <param name="device">Device updated.</param>
        /// <response code="200">On success, return updated device</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceView), Description = "On success, return updated device")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
        public async Task<IActionResult> UpdateDeviceAsync([FromRoute(Name = "deviceId")] int deviceId, [FromBody] DeviceView device)
        {
            await this.DevicesService.UpdateDevice(this.DatabaseContext, deviceId, device);
            // The response echoes the body as the caller sent it; it is not the device reloaded
            // after the update.
            return this.Ok(device);
        }

        /// <summary>
        /// Add devices to existing group.
        /// </summary>
        /// <param name="groupId">The group id of the group.</param>
        /// <param name="deviceIds">List of device ids to add.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">Invalid device or group ids.</response>
        /// <response code="400">Device already exists in group tree.</response>
        /// <response code="403">Modifying autogenerated group.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/add-to-group/{groupId:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device or group ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device already exists in group tree.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Modifying autogenerated group.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> AddDevicesToGroup([FromRoute(Name = "groupId")] int groupId, [FromBody] int[] deviceIds)
        {
            await this.DeviceGroupService.AddDevicesToGroupAsync(this.DatabaseContext, deviceIds, groupId);
            return this.Ok();
        }

        /// <summary>
        /// Delete devices from group.
        /// </summary>
        /// <param name="groupId">The group id of the group.</param>
        /// <param name="deviceIds">List of device ids.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">Invalid device or group ids.</response>
        /// <response code="400">Device does not exist in group.</response>
        /// <response code="403">Modifying autogenerated group.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/remove-from-group/{groupId:int}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device or group ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device does not exist in group.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Modifying autogenerated group.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> RemoveDevicesFromGroup([FromRoute(Name = "groupId")] int groupId, [FromBody] int[] deviceIds)
        {
            await this.DeviceGroupService.RemoveDevicesFromGroupAsync(this.DatabaseContext, deviceIds, groupId);
            return this.Ok();
        }

        /// <summary>
        /// Check if drag and drop devices between groups is available and has errors.
        /// </summary>
        /// <param name="deviceDragDropView">Device ids and from to device group ids.</param>
        /// <response code="200">On success, return device drag drop option</response>
        /// <response code="404">Invalid device or group ids.</response>
        /// <response code="400">Device does not exist in from group.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/check-drag-drop")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DevicesDragDropOption), Description = "On success, return device drag drop option")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device or group ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device does not exist in from group.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize]
        public IActionResult CheckDragAndDropDevicesToGroupOption([FromBody] DeviceDragDropView deviceDragDropView)
        {
            var checker = this.DeviceGroupService.CheckDragAndDropDevicesToGroupOption(this.DatabaseContext, deviceDragDropView);
            return this.Ok(checker);
        }

        /// <summary>
        /// Move devices between groups with drag and drop
        /// </summary>
        /// <param name="deviceDragDropView">Device ids and from to device group ids.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">Invalid device or group ids.</response>
        /// <response code="400">Device does not exist in from group.</response>
        /// <response code="403">Modifying autogenerated group.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/move-devices-between-groups")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device or group ids.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device does not exist in from group.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Modifying autogenerated group.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Groups, FunctionPermissions.Update)]
        public async Task<IActionResult> MoveDevicesBetweenGroups([FromBody] DeviceDragDropView deviceDragDropView)
        {
            await this.DeviceGroupService.MoveDevicesBetweenGroupsDragDropAsync(this.DatabaseContext, deviceDragDropView);
            return this.Ok();
        }

        /// <summary>
        /// Gets the entity dependency.
        /// </summary>
        /// <param name="devices">The devices.</param>
        /// <param name="take">Number of dependencies taken for each dependency type.</param>
        /// <response code="200">On success, return a EntityDependencyView</response>
        /// <response code="404">Invalid device ids</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/get-all-dependencies")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(EntityDependencyView), Description = "On success, return a EntityDependencyView")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device ids")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
        public async Task<IActionResult> GetAllDependenciesOfDevicesAsync([FromBody] int[] devices, [FromQuery] int take = 5)
        {
            // take limits how many dependencies are returned for each dependency type. With the
            // default of 5 and three types, at most 15 entries come back.
            var result = await this.DevicesService.GetAllDependenciesAsync(this.DatabaseContext, devices.ToList(), false, take);
            return ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Deletes the devices permanently.
        /// </summary>
        /// <param name="devices">The devices.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="400">Null or invalid device ids or devices referenced in rules</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid device ids or devices referenced in rules")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [DbContextTransactionFilter]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete, PermissionTypes.NewDevices, FunctionPermissions.Update)]
        public async Task<IActionResult> DeleteDevices([FromBody] int[] devices)
        {
            // The null check must stay before the log line, because string.Join throws on a null
            // array. It also gives the documented 400 response instead of a server error.
            if (devices == null)
            {
                throw new InvalidArgumentException(ErrorCode.NullInput, nameof(devices));
            }

            // The ids are logged before deletion, so the request is on record even if the delete
            // fails and the transaction rolls back.
            Log.Information("Request to delete device Ids: {Join}", string.Join(", ", devices));

            await this.DevicesService.DeleteDevicesAsync(this.DatabaseContext, devices);

            return this.Ok();
        }

        /// <summary>
        /// Gets unapproved devices.
        /// </summary>
        /// <param name="query">Text to match against all values of a device in plain text.</param>
        /// <param name="sortProperty">Sort devices by selected device property.</param>
        /// <param name="sortAsc">Sort device ascending.</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <response code="200">On success, return unapproved devices</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/unapproved")]
        [Route("api/v1/devices/unapproved")]
        [PublicApiMethod(null)]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<UnapprovedDeviceView>), Description = "On success, return unapproved devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetUnApprovedDevices(
            [FromQuery] string query = null,
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 1000)
        {
            // The default take of 1000 is larger than the 100 used by the main device list.
            var (devices, grandTotal) = await this.DevicesService.GetUnApprovedDevices(
                                        this.DatabaseContext,
                                        query,
                                        sortProperty,
                                        sortAsc,
                                        skip,
                                        take);

            var response = ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, devices.Items);
            this.Response.Headers.Add("total-count", devices.TotalCount.ToString());
            // total-count counts the devices matching the query. grand-total-count is the second
            // value returned by the service and is sent unchanged, so clients can show both.
            this.Response.Headers.Add("grand-total-count", grandTotal.ToString());
            return response;
        }

        /// <summary>
        /// Gets any deleted (rejected) devices.
        /// </summary>
        /// <param name="query">Text to match against all values of a device in plain text.</param>
        /// <param name="sortProperty">Sort devices by selected device property.</param>
        /// <param name="sortAsc">Sort device ascending.</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <response code="200">On success, return rejected devices</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/rejected")]
        [Route("api/v1/devices/rejected")]
        [PublicApiMethod(null)]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<UnapprovedDeviceView>), Description = "On success, return rejected devices")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetRejectedDevices(
            [FromQuery] string query = null,
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 1000)
        {
            var (devices, grandTotal) = await this.DevicesService.GetDeletedDevices(
                                        this.DatabaseContext,
                                        query,
                                        sortProperty,
                                        sortAsc,
                                        skip,
                                        take);

            var response = ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, devices.Items);
            this.Response.Headers.Add("total-count", devices.TotalCount.ToString());
            // Same header pair as the unapproved list: total-count for the query,
            // grand-total-count as returned by the service.
            this.Response.Headers.Add("grand-total-count", grandTotal.ToString());
            return response;
        }

        /// <summary>
        /// Approve pending devices.
        /// </summary>
        /// <param name="devices">The list of device ids.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="400">Device already approved.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/unapproved")]
        [Route("api/v1/devices/unapproved")]
        [PublicApiMethod(null)]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device already approved.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.NewDevices, FunctionPermissions.Create)]
        public async Task<IActionResult> ApproveDevicesAsync([FromBody] int[] devices)
        {
            await this.DeviceApprovalService.ApproveDevicesAsync(this.DatabaseContext, devices).ConfigureAwait(false);

            return this.Ok();
        }

        /// <summary>
        /// Gets device usage union.
        /// </summary>
        /// <param name="deviceIds">List of device ids.</param>
        /// <response code="200">On success, return OK</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        /// <response code="403">User does not have permission to access the device.</response>
        [Route("api/devices/usage-union")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DeviceUsageView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "User does not have permission to access the device.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        public async Task<IActionResult> GetDeviceUsageUnion([FromBody] int[] deviceIds)
        {
            var deviceUsageView = await this.DevicesService.GetDeviceUsageUnion(this.DatabaseContext, deviceIds);
            return this.Ok(deviceUsageView);
        }

        /// <summary>
        /// Gets device image.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <response code="200">On success, return OK</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/image")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public IActionResult GetDeviceImage([FromRoute(Name = "deviceId")] int deviceId)
        {
            var (file, fileType) = this.DevicesService.GetDeviceImage(this.DatabaseContext, deviceId);
            // Content-Disposition is set to attachment so browsers download the image rather than
            // showing it inline.
            this.Response.Headers.ContentDisposition = "attachment";

            return this.File(file, fileType);
        }

        /// <summary>
        /// Gets device carousel image.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="index">The index of the image carousel.</param>
        /// <response code="200">On success, return OK</response>
        /// <response code="400">Invalid device id.</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/carousel-image/{index:int}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public IActionResult GetDeviceCarouselImage([FromRoute(Name = "deviceId")] int deviceId, [FromRoute(Name = "index")] int index = 0)
        {
            var (file, fileType, totalCount) = this.DevicesService.GetDeviceCarouselImage(this.DatabaseContext, deviceId, index);
            // total-count carries the number of carousel images, so clients know which index
            // values are valid when paging through them.
            this.Response.Headers.Add("total-count", totalCount.ToString());
            this.Response.Headers.ContentDisposition = "attachment";

            return this.File(file, fileType);
        }

        /// <summary>
        /// Gets device info cards.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="evaluateHideCondition">If true the hide condition is evaluated.</param>
        /// <response code="200">On success, return info cards</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/info-cards")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<InfoCardView>), Description = "On success, return info cards")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public IActionResult GetDeviceInfoCards(
            [FromRoute(Name = "deviceId")] int deviceId,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true)
        {
            var infoCards = this.DeviceViewService.GetInfoCards(this.DatabaseContext, deviceId, evaluateHideCondition);

            return this.Ok(infoCards);
        }

        /// <summary>
        /// Get status flag histories with deviceId.
        /// </summary>
        /// <param name="deviceId">The deviceId.</param>
        /// <response code="200">On success, return status flag history value</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/status-flag-histories")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceStatusFlagHistoryView>), Description = "On success, return status flag history value")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetStatusFlagHistoriesWithDeviceId([FromRoute(Name = "deviceId")] int deviceId)
        {
            var values = await this.DevicesService.GetDeviceStatusFlagHistoriesAsync(this.DatabaseContext, deviceId);
            return this.Ok(values);
        }

        /// <summary>
        /// Gets compliance values with page size limit
        /// </summary>
        /// <param name="query">The compliance info query view.</param>
        /// <response code="200">On success, return compliance histories</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/get-compliant-devices-info")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ComplianceInfoResultView>), Description = "On success, return compliance histories")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetCompliantDevicesInfo([FromBody] ComplianceInfoQueryView query)
        {
            var result = await this.DevicesService.GetDeviceComplianceInfo(this.DatabaseContext, query);
            Log.Debug("total count: {TotalCount} page count: {PageCount}", result.TotalCount, result.Items.Count);

            var response = ControllerResponseHelper.CreateResponse(this.Request, HttpStatusCode.OK, result.Items);
            // As in the device lists, total-count is the full match count, while the body holds
            // only the current page.
            this.Response.Headers.Add("total-count", result.TotalCount.ToString());

            return response;
        }

        /// <summary>
        /// Gets available renderer definitions.
        /// </summary>
        /// <response code="200">On success, return OK</response>
        /// <response code="400">Invalid directory configuration</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/property-renderer")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid directory configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public IActionResult GetMergedPropertyRenderers()
        {
            // Only the top level of the renderer directory is searched; files in subfolders are
            // not loaded.
            var definitions = this.DevicesService.LoadRendererDefinitionsFromDirectory(
                MSParameterInfo.PropertyRendererDefinitionsBaseDir,
                MSParameterInfo.PropertyRendererDefinitionsFileExtension,
                SearchOption.TopDirectoryOnly);

            return this.Ok(definitions);
        }

        /// <summary>
        /// Gets Connect properties.
        /// </summary>
        /// <response code="200">On success, return OK</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/connect-properties")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProfilePropertyView>), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public IActionResult GetConnectProperties()
        {
            var properties = this.DevicesService.GetConnectProperties();
            return this.Ok(properties);
        }

        /// <summary>
        /// Hard delete the device permanently.
        /// </summary>
        /// <param name="deviceIds">The device Ids to hard delete.</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="500">Internal system errors.</response>
        /// <response code="400">Invalid device id</response>
        [Route("api/devices/hard-delete")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid device id")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete, PermissionTypes.NewDevices, FunctionPermissions.Delete)]
        public async Task<IActionResult> HardDeleteDeviceAsync([FromBody] int[] deviceIds)
        {
            // ToCommaSeparated joins the ids for the log line, so the request is recorded before
            // any delete is attempted.
            Log.Information("Request to hard delete device Id: {ToCommaSeparated}", deviceIds.ToCommaSeparated());

            await this.DevicesService.HardDeleteDeviceAsync(this.DatabaseContext, deviceIds).ConfigureAwait(false);

            return this.Ok();
        }

        /// <summary>
        /// Gets all devices information.
        /// </summary>
        /// <param name="deviceIds">The device Ids to get info.</param>
        /// <param name="query">Text to match against all values of a device in plain text.</param>
        /// <param name="sortProperty">Sort devices by selected device property.</param>
        /// <param name="sortAsc">Sort device ascending.</param>
        /// <param name="skip">Devices to skip.</param>
        /// <param name="take">Devices to return.</param>
        /// <param name="evaluateHideCondition">If true the hiding condition is evaluated.</param>
        /// <response code="200">On success, return Device</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/get-all-info")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<DeviceWithNotesAndStatusFlagHistoryView>), Description = "On success, return Device")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize]
        public async Task<IActionResult> GetAllDevicesInfo(
            [FromQuery] int[] deviceIds,
            [FromQuery] string query = null,
            [FromQuery] string sortProperty = null,
            [FromQuery] bool sortAsc = true,
            [FromQuery] int skip = 0,
            [FromQuery] int take = 100,
            [FromQuery(Name = "evaluateHideCondition")] bool evaluateHideCondition = true)
        {
            var deviceInDeviceGroups = this.DevicesService.GetDeviceInDeviceGroups(this.DatabaseContext, deviceIds);
            var result = await this.DeviceViewService.GetDevicesInfoWithNotesAndStatusFlagHistory(
                                 this.DatabaseContext,
                                 deviceIds,
                                 evaluateHideCondition,
                                 deviceInDeviceGroups,
                                 query,
                                 sortProperty,
                                 sortAsc,
                                 skip,
                                 take);

            return this.Ok(result);
        }

        /// <summary>
        /// Sets selected protocol adapter as Remote control PA in the device.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="input">The pa id to set.</param>
        /// <response code="200">Successfully set PA id for remote control.</response>
        /// <response code="400">Device or PA does not support remote control.</response>
        /// <response code="404">Invalid device id or protocol adapter.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/remote-control")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Successfully set PA id for remote control.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Device or PA does not support remote control.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id or protocol adapter.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
        public async Task<IActionResult> SetRemotePaIdForDeviceAsync(
            [FromRoute(Name = "deviceId")] int deviceId,
            [FromBody] SetRemoteControlPaView input)
        {
            // input is dereferenced directly, so the request must carry a body. The service
            // decides whether the device and the protocol adapter support remote control, which
            // produces the documented 400 and 404.
            await this.DeviceRemoteControlService.SetRemoteControlPaIdAsync(
                this.DatabaseContext,
                deviceId,
                input.RemoteControlPaId).ConfigureAwait(false);

            return this.Ok();
        }

        /// <summary>
        /// Gets PAs that support remote control for the device with targeted device policy.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <response code="200">List of protocol adapters that support remote control for device.</response>
        /// <response code="404">Invalid device id.</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/devices/{deviceId:int}/remote-control")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(SupportedProtocolAdaptersView), Description = "List of protocol adapters that support remote control for device.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid device id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
        public IActionResult GetSupportedRemoteControlPasByDevice([FromRoute(Name = "deviceId")] int deviceId)
        {
            var paView = this.DeviceRemoteControlService.GetSupportedRemoteControlPasByDevice(
                this.DatabaseContext,
                deviceId);

            return this.Ok(paView);
        }
    }
}
