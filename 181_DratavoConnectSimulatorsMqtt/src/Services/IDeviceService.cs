/*
 * Declares what the test controller needs from the device simulator: listing ids and TCP devices,
 * changing a device's IP or connection state, initialization from AppSettings, and switches for
 * failures, delays, action timeouts or failures, and print events.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using MQTTnet;
using Serilog;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Mqtt.Config;
using Dratavo.Connect.Simulators.Mqtt.Printers;
using Dratavo.Connect.Simulators.Mqtt.RFID;
using Dratavo.Connect.Simulators.Tcp;

namespace Dratavo.Connect.Simulators.Mqtt.Services
{
    public interface IDeviceService
    {
        List<string> GetAllDeviceIds();

        IEnumerable<TcpDevice> GetAllTcpDevices();

        bool SetDeviceIpAddress(string deviceId, string ipAddress);

        Task<bool> SetDeviceConnectedAsync(string deviceId);

        Task<bool> SetDeviceDisconnectedAsync(string deviceId);

        Task<bool> InitializeSimulatorsAsync(AppSettings appSettings);

        void ToggleFail();

        void SetDelay(int delay);

        /// <summary>
        /// The controller passes its messageId query value here as it arrives, null included;
        /// SetActionFailure below receives it the same way.
        /// </summary>
        void SetActionTimeOut(string messageIds);

        void SetActionFailure(string messageIds, bool shouldActionSendAlert);
        void SimulateZebraPrintEvent(string deviceId);
    }
}
