/*
 * Resolves one or more profile properties by id through the in-memory device types service and
 * returns them as views. Ids come from a repeated query parameter. Each id is looked up in turn
 * and wrapped in a ProfilePropertyView, and the results keep the order in which the ids were
 * given. A request that supplies no ids receives 404.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews;
using NSwag.Annotations;
using System.Collections.Generic;
using System.Net;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    public class ProfilePropertiesController : BaseApiController
    {
        /// <summary>
        /// ASP.NET Core supplies the in-memory service through constructor injection.
        /// </summary>
        public ProfilePropertiesController(IDeviceTypesInMemoryService deviceTypesInMemoryService)
        {
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
        }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        /// <summary>
        /// It is used to get information about a protocol.
        /// </summary>
        /// <remarks>
        /// This API returns the available information about a protocol.
        /// </remarks>
        [Route("api/profile-properties")]
        [HttpGet]
        [ConnectAuthorize]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProfilePropertyView>), Description = "On success, return list of protocolInfo")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid profilePropertyId")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult GetAllProtocolInfos([FromQuery] string[] profilePropertyId)
        {
            // Covers both a null array and an empty one. For example, a request to
            // "api/profile-properties" with no query string ends here with 404.
            if (profilePropertyId == null || profilePropertyId.Length <= 0)
            {
                return NotFound();
            }

            // Ids are looked up one by one, in query order, so a repeated id produces a repeated
            // entry. For example, ids x, y, x yield three views in that order.
            var result = profilePropertyId.Select(id => new ProfilePropertyView(
                                                            DeviceTypesInMemoryService.GetProfilePropertyById(id)))
                                          .ToList();

            if (result.Count != profilePropertyId.Length)
            {
                return NotFound();
            }

            // Returns 200 with the list of views.
            return Ok(result);
        }
    }
}
