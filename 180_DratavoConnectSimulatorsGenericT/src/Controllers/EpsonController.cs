/*
 * Simulates an Epson device API over HTTP, with every route behind the "BasicAuthentication"
 * scheme, and passes all device data to the injected IEpsonService. GET chooses a service call
 * from the group route segment, POST reacts to which known property appears in the JSON body, PUT
 * hands the body to the service and wraps the token it returns, and the agent route forwards a
 * subscription. The controller keeps no state of its own. A missing result or an unrecognised
 * request usually becomes a bare 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NSwag.Annotations;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Services;
using System.ComponentModel;
using System.Net;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Simulators.GenericThermal.Controllers
{
    [ApiController]
    [Authorize(AuthenticationSchemes = "BasicAuthentication")]
    [Produces("application/json")]
    [OpenApiTag("Epson")]
    public class EpsonController : ControllerBase
    {
        /// <summary>
        /// The only dependency, supplied by dependency injection; all device state lives behind
        /// this service.
        /// </summary>
        private readonly IEpsonService EpsonService;

        public EpsonController(IEpsonService epsonService)
        {
            EpsonService = epsonService;
        }

        /// <summary>
        /// Get requests for epson devices
        /// </summary>
        /// <param name="id">The identifier for the device</param>
        /// <param name="group">Desired group of information</param>
        /// <returns>On success, Returns the result of the Get request</returns>
        [OpenApiOperation("Get requests for epson devices", "On success, Returns the result of the Get request")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the result of the Get request", IsNullable = false)]
        [HttpGet("api/v1/device/{id}/{group}", Name = "Epson_Get")]
        public async Task<IActionResult> Get([BindRequired, Description("Id of the device")] string id,
                   [BindRequired, Description("Desired group of information")] string @group,
                   CancellationToken cancellationToken)
        {
            // Group is upper-cased with the invariant culture before comparing, so "alldevices",
            // "AllDevices" and "ALLDEVICES" all take this branch; its result is returned without a
            // null check.
            if (@group.ToUpperInvariant() == "ALLDEVICES")
            {
                JsonNode discover = EpsonService.DiscoverDevices(id);
                return Ok(discover);
            }

            if (@group.ToUpperInvariant() == "ALL")
            {
                JsonNode? epsonDevice = EpsonService.GetDevice(id);
                if (epsonDevice == null)
                {
                    // A null device gives a 500 with no body, not a 404.
                    return StatusCode(500);
                }

                return Ok(epsonDevice);
            }

            if (@group.ToUpperInvariant() == "DEVICESTATUS")
            {
                // The device status group is answered by GetPic, with the same null-to-500 rule as
                // the "ALL" branch.
                JsonNode? status = EpsonService.GetPic(id);
                if (status == null)
                {
                    return StatusCode(500);
                }

                return Ok(status);
            }

            // Any other group, e.g. "network", falls through to a 200 with no body rather than an
            // error.
            return Ok();
        }

        /// <summary>
        /// Post requests for epson devices
        /// </summary>
        /// <param name="id">Identifier for device.</param>
        /// <param name="body">JsonObject containing request parameters</param>
        /// <returns>On success, Returns the result of the Put request</returns>
        [OpenApiOperation("Post requests for epson devices", "On success, Returns the result of the Put request")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the result of the Put request", IsNullable = false)]
        [HttpPost("api/v1/device/{id}", Name = "Epson_Post")]
        public async Task<IActionResult> Post([BindRequired, Description("Id of the device")] string id,
                                             [FromBody] JsonNode body,
                                             CancellationToken cancellationToken)
        {
            // Only the presence of a non-null "RetrieveLogFile" value matters; its content is
            // ignored. It is checked first, so a body carrying both this and "DiscoverPrinters"
            // gets the log file answer.
            if (body.GetPropertyValueByPath("RetrieveLogFile") != null)
            {
                UriBuilder builder = new UriBuilder();
                builder.Scheme = "http";
                builder.Host = Dns.GetHostEntry("LocalHost").HostName;
                builder.Port = 8080;
                builder.Path = "test.txt";
                var member = new { DeviceId = id, Type = "Info", Url = builder.Uri.ToString() };
                // Nests the anonymous object so the JSON is {"RetrieveLogFile": {DeviceId, Type,
                // Url}}.
                var mem = new { RetrieveLogFile = member };
                return Ok(mem);
            }

            if (body.GetPropertyValueByPath("DiscoverPrinters") != null)
            {
                return Ok();
            }

            // A body with neither recognised property gets a 500.
            return StatusCode(500);
        }

        /// <summary>
        /// Changes settings for the device
        /// </summary>
        /// <param name="id">Identifier fot the Device</param>
        /// <param name="body">JsonObject containing device settings</param>
        /// <returns>On success, Returns the operation token to be used for tracking</returns>
        [OpenApiOperation("Changes settings for the device", "On success, Returns the operation token to be used for tracking")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the operation token to be used for tracking", IsNullable = false)]
        [HttpPut("api/v1/device/{id}", Name = "Epson_Put")]
        public async Task<IActionResult> Put([BindRequired, Description("Id of the device")] string id,
                               [FromBody] JsonNode body,
                               CancellationToken cancellationToken)
        {
            // Despite its name, the service call is synchronous and reports success as a bool,
            // with the token as an out value; the token is only used when the call returns true.
            if (EpsonService.SetDeviceStateAsync(id, body, out string? token))
            {
                var tok = new { TokenResponse = new { Error = false, Token = token } };
                return Ok(tok);
            }

            // On failure the token is dropped and a bodyless 500 is returned.
            return StatusCode(500);
        }

        /// <summary>
        /// Subscribe for alerts
        /// </summary>
        /// <param name="body">JsonObject containing callback configuration</param>
        /// <returns>On success, On success, Returns the subscriber information</returns>
        [OpenApiOperation("Subscribe for alerts", "On success, On success, Returns the subscriber information")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(DiscoverDevicesResponse), Description = "On success, Returns the subscriber information", IsNullable = false)]
        [HttpPost("api/v1/agent", Name = "Epson_Subscribe")]
        public async Task<IActionResult> Subscribe([FromBody] EpsonSubscribeBodyWrapper body,
                                                   CancellationToken cancellationToken)
        {
            // Unwraps the inner EpsonSubscribeBody and returns the service result unchanged. This
            // is the only action here that passes its cancellation token on.
            return Ok(await EpsonService.SubscribeAsync(body.EpsonSubscribeBody, cancellationToken));
        }
    }
}
