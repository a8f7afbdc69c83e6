using Microsoft.AspNetCore.Mvc;

using Serilog;

using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.WebEntities;

using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Devices Remote Control API
/// </summary>
public class DevicesRemoteControlController : BaseApiController
{
    /// <summary>
    /// Logger context is the declaring type, found by reflection, so entries are tagged with this
    /// controller.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Access the device remote control session
    /// </summary>
    /// <remarks>This endpoint is used to establish remote shell session to a device.
    /// For more information see the Messaging Service Deployment and Management API Guide.
    /// </remarks>
    /// <param name="deviceId"> Device's unique Id. </param>
    [Route("api/device-remote-control/{deviceId:int}/")]
    [ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
    public void GetDeviceRemoteControlAccess([FromRoute(Name = "deviceId")] int deviceId)
    {
        // The error is logged first, so the missed interception is recorded even if the exception
        // response hides it.
        Log.Error("This request should be intercepted but isn't.");

        // Reaching this line means the intercepting middleware let the request through, so the
        // action fails with an UnhandledException error rather than returning an empty success.
        throw new FailedOperationException(ErrorCode.InternalServerError, "This request should be intercepted but isn't.");
    }
}
