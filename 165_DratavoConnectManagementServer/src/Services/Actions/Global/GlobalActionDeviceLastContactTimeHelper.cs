/*
 * Updates a device's cached last connection check time after a global action that contacts devices
 * succeeds. SubscribeForResultsIfRequired attaches the handler for the given ids only for actions
 * in GlobalActionService.GlobalActionsContactingDevice. The handler then reads the action response
 * and writes a SyntheticDTO carrying the current UTC time into the device cache.
 */
using System.Reflection;
using System.Threading.Channels;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions.Global;

/// <summary>
/// Sets the last device contact time for global actions that send messages to the device.
/// </summary>
public class GlobalActionDeviceLastContactTimeHelper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly ICacheManager _cacheManager;

    public GlobalActionDeviceLastContactTimeHelper(ICacheManager cacheManager)
    {
        _cacheManager = cacheManager;
    }

    public ActionResultCallback? SubscribeForResultsIfRequired(Action action, ActionResultCallback? callback, IEnumerable<int> ids)
    {
        // For any other action, the caller's callback is returned unchanged, even if it is null.
        if (!GlobalActionService.GlobalActionsContactingDevice.Contains(action.Id))
        {
            return callback;
        }

        callback = ActionResultCallback.Subscribe(callback, ids, ActionResultCallbackHandlerAsync);
        return callback;
    }

    private async Task ActionResultCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        TrySetLastContactTimes(callback, resultContext);
    }

    private void TrySetLastContactTimes(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        try
        {
            // The TryGet result is discarded. The null check below covers a missing item, and a
            // null ActionResponse or a false Success also skips the update.
            _ = resultContext.Results.TryGet<ActionResponseResultItem>(out var res);
            if (res is null || res.ActionResponse?.Success != true)
            {
                return;
            }
            _cacheManager.GetCacheManagerDevice().UpdateDeviceState(resultContext.AssociatedId, null, new SyntheticDTO
            {
                LastConnectionCheckTime = DateTimeOffset.UtcNow
            });
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, so a cache failure does not escape the result
            // callback.
            Log.Error(e, "Failed to set last contact times for device id: {deviceId}", resultContext.AssociatedId);
        }
    }
}
