/*
 * Serves HTTP GET and POST endpoints under v2 for reading locations and their home comfort
 * devices, and for changing a thermostat's mode and fan settings. Each action logs the request and
 * then runs CheckBadRequest, which checks the api key, the location, the device type and the
 * device id in that order and returns the first error it finds. Only after that does the action
 * call LocationService. The service's bool result decides between a 200 carrying the out value and
 * a 500 error message. The same LocationService instance serves both the validation lookups and
 * the data calls.
 */
using System.Collections.Generic;
using System.Web.Http;
using Dratavo.IoT.Simulators.HomeComfort.Models;
using Dratavo.IoT.Simulators.HomeComfort.Services;
using Dratavo.IoT.Simulators.HomeComfort.Models.ResponseModels;
using log4net;
using System.Reflection;

namespace Dratavo.IoT.Simulators.HomeComfort.Controller
{
    /// <summary>
    /// <c>LocationController</c> is a web Api controller for all the locaion related requests
    /// </summary>
    public class LocationController : ApiController
    {
        /// <summary>
        /// One static logger, named after the declaring type, shared by every controller instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private AuthorizationService AuthorizationService { get; }
        private MessageService MessageService { get; }
        private LocationService LocationService { get; }
        /// <summary>
        /// Each controller instance builds its own authorization, message and location services, so
        /// nothing here is shared between instances apart from the logger.
        /// </summary>
        public LocationController()
        {
            AuthorizationService = new AuthorizationService();
            MessageService = new MessageService();
            LocationService = new LocationService();
        }

        /// <summary>
        /// the GetAllLocations method
        /// </summary>
        /// <param name="apikey"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/locations")]
        [HttpGet]
        public IHttpActionResult GetAllLocations([FromUri]string apikey)
        {
            Log.Info("GET: 'GetAllLocation' request");
            // Only the key is passed, so locationId stays at its -1 default and the location and
            // device id checks are skipped; deviceType stays null, so the type check is skipped
            // too.
            var checkResult = CheckBadRequest(apikey);

            if (checkResult != null)
            {
                return checkResult;
            }

            // The empty list is overwritten through the out parameter, so the response holds
            // whatever GetAllLocations assigns.
            List<Location> location = new List<Location>();
            if (!LocationService.GetAllLocations(out location))
            {
                return ReturnInternalError();
            }

            return Ok(location);
        }

        /// <summary>
        /// the GetAllDevicesinALocation method
        /// </summary>
        /// <param name="apikey"></param>
        /// <param name="locationid"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices")]
        [HttpGet]

        public IHttpActionResult GetAllDevicesInALocation([FromUri]string apikey,[FromUri] int locationId)
        {
            Log.Info("GET: 'GetAllDevicesInALocation' request.");
            // The location is validated here, while the type and id checks are skipped because
            // both stay null.
            var checkResult = CheckBadRequest(apikey, locationId);

            if (checkResult != null)
            {
                return checkResult;
            }
            List<HomeComfortDevice> devices = new List<HomeComfortDevice>();
            if (!LocationService.GetAllDevicesInALocation(locationId, out devices))
            {
                return ReturnInternalError();
            }
            return Ok(devices);
        }

        /// <summary>
        /// the GetDeviceById method
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceId"></param>
        /// <param name="apikey"></param>
        /// <param name="locationId"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/{deviceType}/{deviceId}")]
        [HttpGet]
        public IHttpActionResult GetDeviceById([FromUri(Name ="deviceType")] string deviceType,  [FromUri(Name = "deviceId")] string deviceId, [FromUri]string apikey, [FromUri]int locationId)
        {
            Log.Info("GET: 'GetDeviceById' request.");
            // All four checks run. If the query sends locationId=-1, the location lookup and the
            // device id lookup are both skipped, and only the key and the device type are checked.
            var checkResult = CheckBadRequest(apikey, locationId, deviceType, deviceId);

            if (checkResult != null)
            {
                return checkResult;
            }

            HomeComfortDevice device = new HomeComfortDevice();
            if (!LocationService.GetDeviceFromLocation(locationId,deviceType, deviceId, out device))
            {
                return ReturnInternalError();
            }

            return Ok(device);
        }

        /// <summary>
        /// the GetThermostat method
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="apikey"></param>
        /// <param name="locationId"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/thermostats/{deviceId}")]
        [HttpGet]

        public IHttpActionResult GetThermostat([FromUri(Name = "deviceId")] string deviceId, [FromUri]string apikey, [FromUri]int locationId)
        {
            Log.Info("GET: 'GetDeviceById' request.");
            // The device type is fixed to "thermostats", so IsValidDeviceType checks that literal
            // rather than a value taken from the route.
            var checkResult = CheckBadRequest(apikey, locationId, "thermostats", deviceId);

            if (checkResult != null)
            {
                return checkResult;
            }

            HomeComfortDevice device = new HomeComfortDevice();
            // When the lookup fails, the client gets the generic 500 message, not a 400 or 404.
            if (!LocationService.GetThermostat(locationId, deviceId, out device))
            {
                return ReturnInternalError();
            }
            return Ok(device);
        }

        /// <summary>
        /// the GetALLDevicesByType method
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="apikey"></param>
        /// <param name="locationId"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/{deviceType}")]
        [HttpGet]
        public IHttpActionResult GetAllDevicesByType([FromUri(Name = "deviceType")] string deviceType, [FromUri]string apikey, [FromUri]int locationId)
        {
            Log.Info("GET: 'GetAllDevicesByType' Request");
            // No device id is passed, so only the key, the location (unless it is -1) and the
            // route's type are checked.
            var checkResult = CheckBadRequest(apikey, locationId, deviceType);

            if (checkResult != null)
            {
                return checkResult;
            }

            List<HomeComfortDevice> devices = new List<HomeComfortDevice>();
            if (!LocationService.GetAllDevicesByType(deviceType, locationId, out devices))
            {
                return ReturnInternalError();
            }

            return Ok(devices);
        }

        /// <summary>
        /// the GetFan method
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="apikey"></param>
        /// <param name="locationId"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/thermostats/{deviceId}/fan")]
        [HttpGet]
        public IHttpActionResult GetFan([FromUri(Name = "deviceId")] string deviceId, [FromUri]string apikey, [FromUri]int locationId)
        {
            Log.Info("GET: 'GetAllDevicesByType' Request");
            // The device id is left out of the check, so HasDevice is not consulted for this
            // device; whether the thermostat exists is left to GetFan.
            var checkResult = CheckBadRequest(apikey, locationId, "thermostats");

            if (checkResult != null)
            {
                return checkResult;
            }

            Fan fan = new Fan();
            // This call takes the device id first and the location second, which is the reverse of
            // GetDeviceFromLocation.
            if (!LocationService.GetFan(deviceId, locationId, out fan))
            {
                return ReturnInternalError();
            }

            return Ok(fan);
        }

        /// <summary>
        /// the SetThermostatMode method
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="apikey"></param>
        /// <param name="locationid"></param>
        /// <param name="newSetting"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/thermostats/{deviceId}")]
        [HttpPost]
        public IHttpActionResult SetThermostatMode([FromUri(Name = "deviceId")] string deviceId, [FromUri]string apikey, [FromUri]int locationId, [FromBody] ChangeableValues newSetting)
        {
            Log.Info("POST: 'SetThermostatMode' Request");
            // As with GetFan, the device id is not validated before the update is attempted.
            var checkResult = CheckBadRequest(apikey, locationId, "thermostats");

            if (checkResult != null)
            {
                return checkResult;
            }

            // The body-bound setting goes to the service without any checks here; any failure the
            // service reports becomes a 500.
            if (!LocationService.SetThermostatMode(deviceId, locationId, newSetting))
            {
                return ReturnInternalError();
            }
            // A successful update returns 200 with an empty body.
            return Ok();
        }

        /// <summary>
        /// SetFanMode
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="apikey"></param>
        /// <param name="locationId"></param>
        /// <param name="fanSetting"></param>
        /// <returns>Ok or BadRequest</returns>
        [Route("v2/devices/thermostats/{deviceId}/fan")]
        [HttpPost]
        public IHttpActionResult SetFanMode([FromUri(Name = "deviceId")] string deviceId, [FromUri]string apikey, [FromUri] int locationId, [FromBody] FanSettings fanSetting)
        {
            Log.Info("POST: 'SetFanMode' Request");
            // Same validation as SetThermostatMode: the key, the location and the fixed
            // thermostats type, with no device id check.
            var checkResult = CheckBadRequest(apikey, locationId, "thermostats");

            if (checkResult != null)
            {
                return checkResult;
            }

            // FanSettings comes from the request body and is passed to the service unchanged; a
            // false result becomes a 500.
            if (!LocationService.SetThermostatFanMode(deviceId, locationId, fanSetting))
            {
                return ReturnInternalError();
            }
            return Ok();
        }

        /// <summary>
        /// Every service failure in this controller maps to this one 500 response with a fixed
        /// message, whatever the cause was.
        /// </summary>
        private IHttpActionResult ReturnInternalError()
        {
            return Content(System.Net.HttpStatusCode.InternalServerError, new ErrorMessage(EnumResponseCode.InternalServerError, "Internal Server Error, the property you request is null"));
        }


        /// <summary>
        /// A locationId of -1 means that no location was given, and null or empty strings mean the
        /// same for the type and the id. The checks run in a fixed order and return on the first
        /// failure, so a bad key yields a 401 before any location or device lookup happens.
        /// </summary>
        private IHttpActionResult CheckBadRequest(string apikey = null, int locationId = -1, string deviceType = null, string deviceId = null)
        {
            IHttpActionResult actionResult = CheckApikey(apikey);
            if (actionResult != null)
                return actionResult;

            actionResult = CheckLocationId(locationId);
            if (actionResult != null)
                return actionResult;

            actionResult = CheckDeviceType(deviceType);
            if (actionResult != null)
                return actionResult;

            // The device id check is given the location because the device lookup is scoped to a
            // location.
            return CheckDeviceId(deviceId, locationId);

        }

        private IHttpActionResult CheckApikey(string apikey)
        {
            // IsNullOrEmpty short-circuits, so IsAuthorized is never called with a null or empty
            // key. The 401 message repeats the key exactly as it was received.
            if (string.IsNullOrEmpty(apikey) || !AuthorizationService.IsAuthorized(apikey))
                return Content(System.Net.HttpStatusCode.Unauthorized, new ErrorMessage(EnumResponseCode.UnAuthorized, "Invalid apikey: " + apikey));

            return null;
        }
        private IHttpActionResult CheckLocationId(int locationId)
        {
            // Only -1 skips the lookup. Any other value, including 0 or another negative number,
            // has to exist in LocationService, or the request gets a 400.
            if (locationId != -1 && !LocationService.HasLocation(locationId))
                return Content(System.Net.HttpStatusCode.BadRequest, new ErrorMessage(EnumResponseCode.BadRequest, "Location not found: " + locationId));

            return null;
        }

        private IHttpActionResult CheckDeviceType(string deviceType)
        {
            // A null or empty type passes. A non-empty type must be one that LocationService
            // accepts.
            if (!string.IsNullOrEmpty(deviceType) && !LocationService.IsValidDeviceType(deviceType))
                return Content(System.Net.HttpStatusCode.BadRequest, new ErrorMessage(EnumResponseCode.BadRequest, "Device type not found: " + deviceType));

            return null;
        }

        private IHttpActionResult CheckDeviceId(string deviceId, int locationId)
        {
            // All three conditions must hold before a 400 is returned. For example, deviceId "x"
            // with locationId -1 passes without any lookup, while the same id with locationId 3 is
            // checked against location 3.
            if (!string.IsNullOrEmpty(deviceId) && locationId != -1 && !LocationService.HasDevice(deviceId, locationId))
                return Content(System.Net.HttpStatusCode.BadRequest, new ErrorMessage(EnumResponseCode.BadRequest, "Device id not exist or not exist in the device type: " + deviceId));

            return null;
        }
    }
}
