/*
 * Tracks which devices and which whole adapters are marked killed, each scoped by Protocol. Device
 * flags and adapter flags are set and queried separately.
 */
using Dratavo.Connect.Simulators.GenericThermal.Helpers;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IKilledRegistry
{
    void AddDevice(Protocol protocol, string deviceId);

    void RemoveDevice(Protocol protocol, string deviceId);

    bool IsDeviceKilled(Protocol protocol, string deviceId);

    void SetAdapterKillStatus(Protocol protocol, bool killed);

    bool IsAdapterKilled(Protocol protocol);
}
