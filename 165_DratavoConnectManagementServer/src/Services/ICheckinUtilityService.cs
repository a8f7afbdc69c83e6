/*
 * Creates and triggers check-in actions for a list of device ids. Init supplies the device action
 * firing service separately from construction, and the trigger call defaults to no callback, a
 * browser notification and no fingerprinting.
 */
using Dratavo.Connect.ManagementServer.Services.Actions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;
public interface ICheckinUtilityService
{
    void Init(IDeviceActionFiringService deviceActionFiringService);
    Task CreateCheckinActionAndTriggerAsync(IEnumerable<int> deviceList, ActionResultCallback actionResultCallback = null,
        bool sendNotificationToBrowser = true, bool isFingerprintingAction = false);
}
