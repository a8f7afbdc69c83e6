using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Tcp.Services;

/// <summary>
/// Lookups by device ID that give the processor the printer simulator and the TCP endpoint used for
/// replies.
/// </summary>
public interface IDeviceStateStore
{
    /// <summary>
    /// Retrieves a simulator instance of a printer of the given device ID.
    /// </summary>
    /// <param name="deviceId">The ID of the device to get the simulator for.</param>
    /// <returns>Decorative interface of the simulator.</returns>
    ISimulator GetPrinter(string deviceId);
    /// <summary>
    /// Retrieves the TCP device of the given device ID.
    /// </summary>
    /// <param name="deviceId">The ID of the device to get the simulator for.</param>
    /// <returns>Type of the TCP device.</returns>
    TcpDevice GetTcpDevice(string deviceId);
}
