/*
 * Declares one async callback that receives action callback info and an action result context.
 */
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IAutoDiscoverDeviceService
{
    Task FirmwareUpdateAutoDiscoverCallbackAsync(IActionResultCallbackInfo callback, ActionResultContext result);
}
