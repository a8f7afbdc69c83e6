/*
 * Sends a device action to devices by id, with a result callback, an optional rule context and a
 * data collection flag. Init receives the in-memory device ping action service. The browser
 * notification and fingerprint flags default to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Services.ActionWorkflow;
using Dratavo.IoT.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    public interface IDeviceActionFiringService : System.IDisposable
    {
        void Init(IDevicePingActionInMemoryService devicePingActionInMemoryService);

        Task SendDeviceActionToPAAsync(
            Action action,
            ActionResultCallback callback,
            IEnumerable<int> deviceIds,
            RuleRunCtxOptional ruleCtx,
            bool collectData,
            bool sendBrowserNotification = false,
            bool isFingerprintAction = false
        );
    }
}
