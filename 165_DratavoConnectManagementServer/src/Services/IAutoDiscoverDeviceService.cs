/*
 * Handles the result of a firmware update action, receiving the callback info and the action
 * result context.
 */
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;
public interface IAutoDiscoverDeviceService
{
    Task FirmwareUpdateAutoDiscoverCallbackAsync(IActionResultCallbackInfo callback, ActionResultContext result);
}
