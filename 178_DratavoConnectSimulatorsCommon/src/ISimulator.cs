/*
 * Contract for a simulated device: connecting and disconnecting return bool tasks, plus IP
 * address, delay, failure toggling, alert sending, start and save.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.Simulators.Common;

public interface ISimulator
{
    string GetIId();
    
    Task<bool> Connect();
    
    Task<bool> Disconnect();

    string GetIpAddress();
    
    bool SetIpAddress(string ipAddress);
    
    void SetDelay(int delay);
    
    void ToggleFail();
    
    void SendAlert();
    
    Task<bool> StartAsync();

    Task SaveAsync();

    bool IsConnected();

    bool IsDisconnecting();
    
    void SendDeviceErrorConditionAlert();
}
