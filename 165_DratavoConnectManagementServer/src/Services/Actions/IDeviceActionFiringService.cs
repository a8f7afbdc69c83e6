/*
 * Disposable service that sends a protocol action with a result callback to a set of device ids,
 * along with a rule context and a data collection flag. Init supplies the in-memory device ping
 * action service.
 */
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions
{
    public interface IDeviceActionFiringService : IDisposable
    {
        void Init(IDevicePingActionInMemoryService devicePingActionInMemoryService);

        Task SendDeviceActionToPAAsync(
            Action action, ActionResultCallback callback,
            IEnumerable<int> deviceIds, RuleRunCtxOptional ruleCtx, bool collectData,
            bool sendBrowserNotification = false, bool isFingerprintAction = false);
    }
}
