/*
 * Contract that keys killed-device entries by protocol and device id together, and adapter kill
 * status by protocol alone.
 */
using Dratavo.IoT.Simulators.GenericThermal.Helpers;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

public interface IKilledRegistry
{
    void AddDevice(Protocol protocol, string deviceId);
    void RemoveDevice(Protocol protocol, string deviceId);
    bool IsDeviceKilled(Protocol protocol, string deviceId);

    void SetAdapterKillStatus(Protocol protocol, bool killed);
    bool IsAdapterKilled(Protocol protocol);
}
