/*
 * Declares the device operations the simulator depends on: listing device IDs, setting IP address
 * and connection state, initializing simulators from AppSettings, and switches for failures,
 * delays and action timeouts; most members report success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.Simulators.Mqtt.Config;

namespace Dratavo.IoT.Simulators.Mqtt.Services
{
    public interface IDeviceService
    {
        Task<List<string>> GetAllDeviceIds();

        bool SetDeviceIpAddress(string deviceId, string ipAddress);

        Task<bool> SetDeviceConnectedAsync(string deviceId);

        Task<bool> SetDeviceDisconnectedAsync(string deviceId);

        Task<bool> InitializeSimulatorsAsync(AppSettings appSettings);

        void ToggleFail();

        void SetDelay(int delay);

        void SetActionTimeOut(string messageIds);

        void SetActionFailure(string messageIds, bool shouldActionSendAlert);
    }
}
