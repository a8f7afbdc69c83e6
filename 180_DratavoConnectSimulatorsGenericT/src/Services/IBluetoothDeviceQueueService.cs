/*
 * Contract for queueing a typed payload to a device under a message id, with an optional timeout;
 * it returns an Operation.
 */
using Dratavo.Connect.Simulators.Common.GenericSim;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IBluetoothDeviceQueueService
{
    Task<Operation> Enqueue<T>(string messageId, string deviceId, T payload, int? timeout, CancellationToken cancellationToken);
}
