/*
 * Records, per protocol, which device ids are marked killed and whether that protocol's adapter is
 * marked killed. Concurrent dictionaries let callers on several threads share the state. Null or
 * blank device ids are logged and ignored, and IsDeviceKilled returns false for them. A protocol
 * with no entries reads as not killed.
 */
using Serilog;
using Dratavo.IoT.Simulators.GenericThermal.Helpers;
using System;
using System.Collections.Concurrent;

namespace Dratavo.IoT.Simulators.GenericThermal.Services
{
    public class KilledRegistry : IKilledRegistry
    {
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ConcurrentDictionary<Protocol, ConcurrentDictionary<string, bool>> _killedDevicesByProtocol =
    new ConcurrentDictionary<Protocol, ConcurrentDictionary<string, bool>>();

        // Track adapter kill status per communication type
        private readonly ConcurrentDictionary<Protocol, bool> _adapterKillStatus = new ();

        public void AddDevice(Protocol protocol, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return;
            }

            // The inner dictionary is created on first use with case-insensitive keys, so "Dev1"
            // and "dev1" are one entry. Adding an id that is already present leaves the registry
            // unchanged.
            _killedDevicesByProtocol.GetOrAdd(protocol, _ => new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase))
                                    .TryAdd(deviceId, true);
        }
        public void RemoveDevice(Protocol protocol, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return;
            }
            if (_killedDevicesByProtocol.TryGetValue(protocol, out var deviceDictionary))
            {
                // Removing an unknown id, or one under a protocol with no entries, does nothing.
                deviceDictionary.TryRemove(deviceId, out _);
            }
        }
        public bool IsDeviceKilled(Protocol protocol, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return false;
            }

            return _killedDevicesByProtocol.TryGetValue(protocol, out var deviceDictionary)
                   && deviceDictionary.ContainsKey(deviceId);
        }

        public void SetAdapterKillStatus(Protocol protocol, bool killed)
        {
            // The last call wins, so passing false after true clears the kill status while keeping
            // the key.
            _adapterKillStatus.AddOrUpdate(protocol, killed, (key, oldValue) => killed);
        }
            
        public bool IsAdapterKilled(Protocol protocol)
        {
            return _adapterKillStatus.TryGetValue(protocol, out bool isKilled) && isKilled;
        }

    }
}
