using System.Net;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services.Tenants;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Controller for managing all the Tenant REST APIs.
    /// </summary>
    public class TenantsController : BaseApiController
    {
        /// <summary>
        /// Constructor for the Tenants Controller. This is injected with all the required services to serve requests.
        /// </summary>

        public TenantsController(ITenantsService tenantsService)
        {
            TenantsService = tenantsService;
        }

        /// <summary>
        /// Set only in the constructor from the injected service.
        /// </summary>
        private ITenantsService TenantsService { get; }

        /// <summary>
        /// Gets the connect instance id.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, typeof(TenantView), Description = "On success, return the Connect instance ID.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/tenants/id")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetConnectInstanceId()
        {
            // The service result is wrapped in a TenantView, matching the 200 response type
            // declared for the API description.
            return Ok(new TenantView(TenantsService.GetConnectInstanceId()));
        }

    }
}
