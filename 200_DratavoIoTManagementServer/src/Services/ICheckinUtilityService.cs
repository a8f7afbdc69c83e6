using Dratavo.IoT.ManagementServer.Services.Actions;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Generates on-demand checkin actions and triggers them on devices.
/// </summary>
public interface ICheckinUtilityService
{
    /// <summary>
    /// Takes the firing service that later triggers the actions, so it is called before any trigger
    /// request.
    /// </summary>
    void Init(IDeviceActionFiringService deviceActionFiringService);

    /// <summary>
    /// The callback may be null; browser notification is on unless turned off, and the action is
    /// not a fingerprinting action unless asked.
    /// </summary>
    Task CreateCheckinActionAndTriggerAsync(IEnumerable<int> deviceList, ActionResultCallback actionResultCallback = null, bool sendNotificationToBrowser = true, bool isFingerprintingAction = false);
}
