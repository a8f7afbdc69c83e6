/*
 * Exposes administration endpoints under api/cluster-management-services that drive cluster
 * orchestration: enabling maintenance mode, registering or removing management server instances,
 * choosing a preferred failover instance, changing the SQL Server connection and rebooting the
 * local API. Each action hands its input to IClusterOrchestrationService and returns either OK or
 * the service's own result, so any state change and its failures come from that service. Each
 * action requires an Administration permission, with Create, Update or Delete chosen per action.
 */
using System.Net;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Cluster management controller.
/// </summary>
public class ClusterManagementController : BaseApiController
{
    /// <summary>
    /// A static Serilog logger tagged with this controller's type and shared by all instances.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(ClusterManagementController));

    public ClusterManagementController(IClusterOrchestrationService clusterOrchestrationService)
    {
        ClusterOrchestrationService = clusterOrchestrationService;
    }

    /// <summary>
    /// The property is set only in the constructor; the private setter is not used anywhere else in
    /// this class.
    /// </summary>
    private IClusterOrchestrationService ClusterOrchestrationService { get; set; }

    /// <summary>
    /// Enable a cluster maintenance mode for certain period.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Create)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cluster-management-services/maintenance")]
    [HttpPost]
    public async Task<IActionResult> EnableClusterMaintenanceMode([FromBody] EnableClusterMaintenanceView enableClusterMaintenanceView)
    {
        Log.Debug("Enable a cluster maintenance mode");
        // PeriodSec is forwarded unchanged, and this action applies no range check to it.
        await ClusterOrchestrationService.NotifyMaintenanceModeEnabledAsync(enableClusterMaintenanceView.PeriodSec).ConfigureAwait(false);
        
        return Ok();
    }

    /// <summary>
    /// Add new ManagementService instance into cluster.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Create)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cluster-management-services")]
    [HttpPost]
    public async Task<IActionResult> AddManagementServiceInstance([FromBody] AddManagementServiceInstanceView addMsInstanceView)
    {
        // Serilog message-template placeholders capture ComponentId, Host and Port as structured
        // properties rather than plain text.
        Log.Debug("AddManagementServiceInstance: {ComponentId} - {Host}:{Port}", addMsInstanceView.ComponentId,
                                                                                    addMsInstanceView.Host,
                                                                                    addMsInstanceView.Port);

        // The request supplies only identity, location and version. The type is fixed to
        // ManagementServer and the mode to Boss, so this endpoint can register no other kind of
        // component.
        var componentInfo = new ClusterComponentInfo()
        {
            ComponentId = addMsInstanceView.ComponentId,
            Host = addMsInstanceView.Host,
            Port = addMsInstanceView.Port,
            Version = addMsInstanceView.Version,
            ComponentType = Dratavo.Connect.Common.ComponentType.ManagementServer,
            ComponentMode = ComponentClusterMode.Boss
        };

        await ClusterOrchestrationService.RegisterNewComponentAsync(componentInfo).ConfigureAwait(false);

        return Ok();
    }

    /// <summary>
    /// Manually set a preferred from failover instance.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid component id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cluster-management-services/{msComponentId}")]
    [HttpPost]
    public async Task<IActionResult> SetPreferredManagementServiceFailoverInstance([FromRoute(Name = "msComponentId")] string msComponentId)
    {
        // The explicit string type argument selects Serilog's generic Debug overload for a single
        // property value.
        Log.Debug<string>("SetPreferredManagementServiceFailoverInstance: {MsComponentId}", msComponentId);

        await ClusterOrchestrationService.DefinePreferredInstanceAsync(msComponentId)
                                            .ConfigureAwait(false);

        return Ok();
    }

    /// <summary>
    /// Delete management service instance from cluster.
    /// It is allowed to delete only stopped management service instance.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Delete)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid component id")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Management server instance is active. Cannot delete")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system error")]
    [Route("api/cluster-management-services/{msComponentId}")]
    [HttpDelete]
    public async Task<IActionResult> DeleteManagementServerInstance([FromRoute(Name = "msComponentId")] string msComponentId)
    {
        // The route id is passed unchanged along with a fixed true flag. The documented rule that
        // only stopped instances may be deleted is not checked in this action itself.
        await ClusterOrchestrationService.RemoveNotActiveComponentAsync(msComponentId, true).ConfigureAwait(false);

        return Ok();
    }

    /// <summary>
    /// Update SQL server connection info and connection string.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(SqlServerConnectionUpdateResult), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid component id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cluster-management-services/sql-server-connection")]
    [HttpPut]
    public async Task<SqlServerConnectionUpdateResult> UpdateSqlServerConnectionInfoAsync([FromBody] SqlServerConnectionUpdateInfo newConnectionInfo)
    {
        // Unlike the other actions, this one returns the service result as a typed value, so
        // ASP.NET Core serializes it as the 200 body.
        return await ClusterOrchestrationService.UpdateSqlServerConnectionInfoAsync(newConnectionInfo)
                                                .ConfigureAwait(false);
    }

    /// <summary>
    /// Reboot the API of the current management server.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/cluster-management-services/current/reboot-api")]
    [HttpPut]
    public async Task<IActionResult> RebootApiOfCurrentManagementServerAsync([FromBody] RebootParameters rebootParameters)
    {
        // A null body is tolerated, because the null-conditional operators pass a null delay and
        // LogoffUsers defaults to false. For example, no body gives the arguments (null, false).
        await ClusterOrchestrationService.RebootUnderlyingComponentAsync(rebootParameters?.DelaySec, rebootParameters?.LogoffUsers ?? false)
                                .ConfigureAwait(false); 
        
        // OK is sent once the service call's task has completed.
        return Ok();
    }
}
