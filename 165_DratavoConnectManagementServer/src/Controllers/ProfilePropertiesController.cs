/*
 * Looks up profile properties by id in an in-memory device types service and returns them as
 * ProfilePropertyView objects, one per requested id and in request order. An empty or missing id
 * list yields 404. An id with no match is logged and raised as an InvalidArgumentException, which
 * ends the whole request rather than returning a partial list.
 */
using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// ProfileProperties controller
    /// </summary>
    public class ProfilePropertiesController : BaseApiController
    {
        /// <summary>
        /// Because this is a static initializer, GetCurrentMethod runs in the type initializer,
        /// whose declaring type is this controller, so log entries carry this class as their source
        /// context.
        /// </summary>
        private static readonly ILogger Log = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePropertiesController"/> class.
        /// </summary>
        /// <param name="deviceTypesInMemoryService">The in-memory device types service.</param>
        public ProfilePropertiesController(IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
        }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }


        /// <summary>
        /// Retrieves profile property information for the specified profile property identifiers.
        /// </summary>
        /// <param name="profilePropertyId">The profile property identifiers to retrieve information for.</param>
        /// <returns>The profile property information.</returns>
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProfilePropertyView>), Description = "On success, return list of profileProperties")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid profilePropertyId")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/profile-properties")]
        [HttpGet]
        public IActionResult GetByIds([FromQuery] string[] profilePropertyId)
        {
            // The ids arrive from repeated query keys, e.g.
            // ?profilePropertyId=a&profilePropertyId=b binds ["a","b"]; when no key is sent the
            // array is empty or null and the request gets 404.
            if (profilePropertyId == null || profilePropertyId.Length <= 0)
            {
                return NotFound();
            }

            // Select is lazy, and ToList forces every lookup here, so a missing id throws inside
            // this action. Duplicate ids are each looked up and appear twice in the result.
            var result = profilePropertyId.Select(id =>
            {
                var profileProperty = DeviceTypesInMemoryService.GetProfilePropertyById(id);
                
                if (profileProperty == null)
                {
                    Log.Error("Not found profile property with ID = {ProfilePropertyId}", id);
                    throw new InvalidArgumentException(ErrorCode.NotFoundProfileProperty, "profilePropertyId");
                }

                return new ProfilePropertyView(profileProperty);
            }).ToList();

            if (result.Count != profilePropertyId.Length)
            {
                return NotFound();
            }

            return Ok(result);
        }
    }
}
