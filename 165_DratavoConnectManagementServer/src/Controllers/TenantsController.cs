using System.Net;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Tenants;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using NSwag.Annotations;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// APIs related to tenants operations.
/// </summary>
public class TenantsController : BaseApiController
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TenantsController"/> class.
    /// </summary>
    public TenantsController(ITenantsService tenantsService)
    {
        TenantsService = tenantsService;
    }

    /// <summary>
    /// Held for the lifetime of the controller instance and never reassigned after construction.
    /// </summary>
    private ITenantsService TenantsService { get; }

    /// <summary>
    /// Gets a tenant Connect Instance ID.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(TenantView), Description = "On success, return the Connect instance ID.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/tenants/id")]
    [HttpGet]
    [ConnectAuthorize]
    public IActionResult GetConnectInstanceId()
    {
        // The service supplies the identifier; this action only wraps it in a TenantView, so any
        // failure there surfaces as the documented 500 response.
        return Ok(new TenantView(TenantsService.GetConnectInstanceId()));
    }
}
