/*
 * An ASP.NET Core controller that exposes a Bluetooth printer-style HTTP API backed by two
 * injected services. Most device actions follow one pattern. Each builds a BluetoothResponse and
 * hands an action name, the device id, a payload and an optional queue timeout to the queue
 * service. It copies whatever comes back into Value and sets Success from whether that result is
 * null. On failure it logs the error and fills the error fields through FillErrorFields. Device
 * listing and root-certificate upload skip the queue and call the device service directly.
 * GetToken answers without authentication.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Serilog;
using Dratavo.IoT.Simulators.Common.BluetoothDevice;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Requests;
using Dratavo.IoT.Simulators.Common.BluetoothDevice.Responses;
using Dratavo.IoT.Simulators.Common.GenericSim;
using Dratavo.IoT.Simulators.GenericThermal.Controllers.Common;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using Dratavo.IoT.Simulators.GenericThermal.Models;
using Dratavo.IoT.Simulators.GenericThermal.Models.Bodies;
using Dratavo.IoT.Simulators.GenericThermal.Models.Responses;
using Dratavo.IoT.Simulators.GenericThermal.Services;

#endregion

namespace Dratavo.IoT.Simulators.GenericThermal.Controllers
{
    /// <summary>
    /// Bearer authentication applies to every action here except those marked AllowAnonymous, which
    /// is only GetToken. Responses are declared as JSON.
    /// </summary>
    [ApiController]
    [Produces("application/json")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    [OpenApiTag("BluetoothDevices")]
    public class BluetoothDeviceController : ControllerBase
    {
        /// <summary>
        /// Receives named actions for a device and returns a result object, or null when the action
        /// could not be enqueued. Every per-device action endpoint depends on that null check.
        /// </summary>
        private readonly IBluetoothDeviceQueueService BluetoothDeviceQueueService;
        /// <summary>
        /// Used only for the device list and the root-certificate upload, which run without the
        /// queue.
        /// </summary>
        private readonly IBluetoothDeviceService BluetoothDeviceService;

        /// <summary>
        /// A single static Serilog context tagged with this controller's type, shared by all
        /// request instances.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both services come from dependency injection; the controller keeps no other per-request
        /// state.
        /// </summary>
        public BluetoothDeviceController(IBluetoothDeviceQueueService bluetoothDeviceQueueService, IBluetoothDeviceService bluetoothDeviceService)
        {
            BluetoothDeviceQueueService = bluetoothDeviceQueueService;
            BluetoothDeviceService = bluetoothDeviceService;
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Bearer requirement, so clients can call this
        /// before they hold a token.
        /// </summary>
        [OpenApiOperation("Returns the list of the currently available devices.", "On success, Returns the list of the currently available devices")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothDiscoveryResponse), Description = "On success, Returns the list of the currently available devices")]
        [HttpPost, Route("v3/oauth2/token", Name = "GetToken")]
        [AllowAnonymous]
        public async Task<IActionResult> GetToken(CancellationToken cancellationToken)
        {
            // The token and scope come from new Guid(), which gives the same value on every call,
            // so each caller gets identical strings. Only expires_in carries a chosen number, 3600
            // seconds.
            var model = new
            {
                access_token = new Guid().ToString(),
                token_type = "bearer",
                expires_in = 3600, // e.g. 1 hour
                scope = new Guid().ToString(),
            };

            // Nothing is stored, so the returned token is not checked against anything later in
            // this controller.
            return Ok(model);
        }

        /// <summary>
        /// Returns the device service's list as is, with no queueing and no success wrapper.
        /// </summary>
        [OpenApiOperation("Returns the list of the currently available devices.", "On success, Returns the list of the currently available devices")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the list of the currently available devices")]
        [HttpGet, Route("v3/list", Name = "BluetoothDevice_DiscoverDevices")]
        public async Task<IActionResult> DiscoverDevices(CancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so the call runs to completion even if the
            // client disconnects.
            var responseDevices = BluetoothDeviceService.GetDevices();
            var response = responseDevices;
            return Ok(response);
        }

        /// <summary>
        /// Enqueues a CheckIn action. The HTTP reply only says whether it was queued; the OpenAPI
        /// text states that the device information itself goes to a webhook.
        /// </summary>
        [OpenApiOperation("Get device info", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/complete", Name = "Device_GetDeviceState_Bluetooth")]
        public async Task<IActionResult> GetDeviceInfo([BindRequired, Description("Id of the device")] string deviceId, [FromBody][Description("Timeout")]BluetoothTimeout timeout, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();
            // Unlike the other string-payload actions, which pass the device id twice, this one
            // passes an empty string as the payload. When TimeoutBody is absent, the queue timeout
            // argument is null and the queue service decides what that means.
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("CheckIn", deviceId, "", timeout.TimeoutBody?.Queue, cancellationToken);

            response.Value = operation;

            // A null result is the only failure signal; a non-null result of any content counts as
            // success.
            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action CheckIn for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                // Enqueue failures for info, files and certificates listing use the generic
                // Internal code. ErrorSource is always 0 in this controller.
                FillErrorFields(response, ErrorId.Internal, 0, errorText);
            }
            else
            {
                response.Success = true;
            }

            // The status is 200 on both paths, so clients must read Success and the error fields
            // rather than the HTTP code.
            return Ok(response);
        }

        /// <summary>
        /// Enqueues GetDeviceFiles with the device id as payload. The timeout is read from a
        /// request body even though the route is a GET.
        /// </summary>
        [OpenApiOperation("Get device files", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
        [HttpGet, Route("v3/printer/{deviceId}/aepdm/filesystem/list/queue", Name = "Device_GetDeviceFiles_Bluetooth")]
        public async Task<IActionResult> GetDeviceFolder([BindRequired, Description("Id of the device")] string deviceId, [FromBody][Description("Timeout")]BluetoothTimeout timeout, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // The device id doubles as the payload, so the queued job identifies the device from
            // either argument.
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("GetDeviceFiles", deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);

            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action GetDeviceFiles for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.Internal, 0, errorText);
            }
            else
            {
                response.Success = true;
            }

            return Ok(response);
        }

        /// <summary>
        /// Same flow as GetDeviceFolder, under the GetDeviceCertificates action name and route.
        /// </summary>
        [OpenApiOperation("Get device files", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [OpenApiOperationProcessor(typeof(DeviceStateSampleProcessor))]
        [HttpGet, Route("v3/printer/{deviceId}/aepdm/system/certificates/list/queue", Name = "Device_GetDeviceCertificates_Bluetooth")]
        public async Task<IActionResult> GetDeviceCertificates([BindRequired, Description("Id of the device")] string deviceId, [FromBody][Description("Timeout")] BluetoothTimeout timeout, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // On failure, for device "abc" the text becomes "Couldn't enqueue action
            // GetDeviceCertificates for abc" with code Internal and source 0.
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("GetDeviceCertificates", deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);

            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action GetDeviceCertificates for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.Internal, 0, errorText);
            }
            else
            {
                response.Success = true;
            }

            return Ok(response);
        }

        /// <summary>
        /// The BindRequired and Description attributes sit on the body parameter here. deviceId has
        /// no attributes but still binds from the {deviceId} route segment by name.
        /// </summary>
        [OpenApiOperation("Reboot device", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/action/restart/queue", Name = "Device_RebootDevice_Bluetooth")]
        public async Task<IActionResult> RebootDevice([BindRequired, Description("deviceId required to identify the device")][FromBody] BluetoothTimeout timeout, string deviceId, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // The string payload is the device id, matching Shutdown and PrintTestPage.
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("Reboot", deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action Reboot for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                // Reboot failures get their own ErrorId instead of Internal, as do all the
                // remaining action endpoints.
                FillErrorFields(response, ErrorId.Reboot, 0, errorText);
            }
            else
            {
                response.Success = true;
            }

            return Ok(response);
        }

        /// <summary>
        /// Takes a typed body and forwards it as the payload, so the queue job sees every reset
        /// option the client sent.
        /// </summary>
        [OpenApiOperation("Factory reset device", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/action/reset/queue", Name = "Device_FactoryReset_Bluetooth")]
        public async Task<IActionResult> FactoryReset([FromBody] BluetoothFactoryResetBody body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // The timeout is nested in the body here, not in a separate BluetoothTimeout.
            // body?.Timeout?.Queue yields null when either the body or its Timeout is missing.
            var operation = await BluetoothDeviceQueueService.Enqueue<BluetoothFactoryResetBody>("FactoryReset", deviceId, body, body?.Timeout?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action FactoryReset for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.FactoryReset, 0, errorText);
            }
            else
            {
                response.Success = true;

                // The IsEnabled guard skips the Debug call entirely when Debug is off. The message
                // is logged once the enqueue succeeds; the device is not looked up here.
                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Forwards the whole firmware request as the payload, with its embedded timeout, under the
        /// InstallFirmware action name.
        /// </summary>
        [OpenApiOperation("Install firmware update", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/action/uploadandfirmwareinstall", Name = "Device_InstallFirmwareUpdate_Bluetooth")]
        public async Task<IActionResult> InstallFirmwareUpdate([FromBody] BluetoothFirmwareUpdateRequest body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // For example, a failed enqueue for device "abc" returns Success false, ErrorCode
            // InstallFirmware, ErrorSource 0 and the text "Couldn't enqueue action InstallFirmware
            // for abc", still with HTTP 200.
            var operation = await BluetoothDeviceQueueService.Enqueue<BluetoothFirmwareUpdateRequest>("InstallFirmware", deviceId, body, body?.Timeout?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action InstallFirmware for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.InstallFirmware, 0, errorText);
            }
            else
            {
                response.Success = true;

                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Same shape as RebootDevice, but deviceId comes first and the body binds as a plain
        /// FromBody BluetoothTimeout.
        /// </summary>
        [OpenApiOperation("Shutdown device", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/action/shutdown/queue", Name = "Device_ShutdownDevice_Bluetooth")]
        public async Task<IActionResult> ShutdownDevice([BindRequired, Description("deviceId required to identify the device")] string deviceId, [FromBody] BluetoothTimeout timeout, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("Shutdown", deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action Shutdown for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.Shutdown, 0, errorText);
            }
            else
            {
                response.Success = true;

                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Enqueues PrintTestPage with the device id as payload. A successful enqueue is followed
        /// by the same guarded Debug log as the other actions.
        /// </summary>
        [OpenApiOperation("Print test page", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/action/testprint/queue", Name = "Device_PrintTestPage_Bluetooth")]
        public async Task<IActionResult> PrintTestPage([BindRequired, Description("deviceId required to identify the device")] string deviceId, [FromBody] BluetoothTimeout timeout, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();
            var operation = await BluetoothDeviceQueueService.Enqueue<string>("PrintTestPage", deviceId, deviceId, timeout.TimeoutBody?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action PrintTestPage for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.PrintTestPage, 0, errorText);
            }
            else
            {
                response.Success = true;

                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// A PUT that enqueues settings changes. Only the Update part of the request is forwarded
        /// as a ChangeSettingsModel, while Timeout travels separately as the queue argument.
        /// </summary>
        [OpenApiOperation("Change device settings", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPut, Route("v3/printer/{deviceId}/aepdm/set/queue", Name = "Device_ChangeSettings_Bluetooth")]
        public async Task<IActionResult> ChangeSettings([FromBody, BindRequired, Description("changes to be updated")] ChangeSettingsRequest body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // body.Update is read directly, while the timeout lookup goes through
            // body?.Timeout?.Queue.
            var operation = await BluetoothDeviceQueueService.Enqueue<ChangeSettingsModel>("ChangeSettings", deviceId, body.Update, body?.Timeout?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action ChangeSettings for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.ChangeSettings, 0, errorText);
            }
            else
            {
                response.Success = true;

                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Forwards the full certificate request, with its own Timeout, as the payload of an
        /// UpdateCertificates job for one device.
        /// </summary>
        [OpenApiOperation("Update certificates", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/printer/{deviceId}/aepdm/system/certificates/install/queue", Name = "Device_UpdateCertificates_Bluetooth")]
        public async Task<IActionResult> UpdateCertificates([FromBody] BluetoothCertificateUpdateRequest body, [BindRequired, Description("deviceId required to identify the device")] string deviceId, CancellationToken cancellationToken)
        {
            var response = new BluetoothResponse();

            // The generic argument matches the body type, so the queue stores the request object
            // itself rather than a converted model.
            var operation = await BluetoothDeviceQueueService.Enqueue<BluetoothCertificateUpdateRequest>("UpdateCertificates", deviceId, body, body?.Timeout?.Queue, cancellationToken);
            response.Value = operation;

            if (operation == null)
            {
                var errorText = $"Couldn't enqueue action UpdateCertificates for {deviceId}";

                Logger.Error(errorText);
                response.Success = false;

                FillErrorFields(response, ErrorId.UpdateCertificates, 0, errorText);
            }
            else
            {
                response.Success = true;

                if (Logger.IsEnabled(Serilog.Events.LogEventLevel.Debug))
                {
                    Logger.Debug("Device with id {DeviceId} found", deviceId);
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Account-level route with no device id. It awaits the device service directly and returns
        /// its outcome instead of queueing.
        /// </summary>
        [OpenApiOperation("Update root certificate", "On success, returns success message and sends info to webhook.")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(BluetoothResponse), Description = "On success, returns success message and sends info to webhook.")]
        [HttpPost, Route("v3/aepdm/account/certificate/upload", Name = "Device_UpdateConnectRootCertificate_Bluetooth")]
        public async Task<IActionResult> UpdateConnectRootCertificate([FromBody] BluetoothUpdateRootCertificateRequest body, CancellationToken cancellationToken)
        {
            // The comparison is an exact, case-sensitive string equality. "webhook" selects the
            // webhook path, while "Webhook" or any other value, including null, gives false.
            var isWebhook = body.CertificateType == "webhook";

            // The certificate text is wrapped in UpdateWebhookCertificateBody for both certificate
            // kinds; only the isWebhook flag tells the service which one it is.
            var certificateContent = new UpdateWebhookCertificateBody()
            {
                content = body.Certificate
            };

            // The cancellation token is not forwarded. The service's boolean result alone picks
            // between the two reply shapes.
            if (await BluetoothDeviceService.UpdateRootCertificateAsync(certificateContent, isWebhook))
            {
                var okModel = new
                {
                    success = true,
                    message = "Successfully Uploaded"
                };

                return Ok(okModel);
            }

            // On failure the reply is a BluetoothResponse with Success false and no error code or
            // text. It is still sent with status 200, just like the anonymous success object.
            var model = new BluetoothResponse()
            {
                Success = false
            };
            return Ok(model);
        }

        /// <summary>
        /// Copies the three error values onto the response; it does not touch Success, so callers
        /// set that themselves beforehand. errorSource is nullable, but every caller here passes 0.
        /// </summary>
        private void FillErrorFields(BluetoothResponse response, ErrorId errorCode, int? errorSource, string errorText)
        {
            response.ErrorCode = errorCode;
            response.ErrorSource = errorSource;
            response.ErrorText = errorText;

            return;
        }
    }
}
