using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    /// <summary>
    /// Registry for tracking killed devices and adapters/servers across protocols.
    /// Provides thread-safe operations for marking devices/adapters as killed or alive.
    /// </summary>
    public class KilledRegistry : IKilledRegistry
    {
        /// <summary>
        /// The logger is tagged with this class's type, so entries can be filtered by source.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each protocol has its own set of killed device ids. The inner dictionary is used only as
        /// a set, and its bool value is always true.
        /// </summary>
        private readonly ConcurrentDictionary<Protocol, ConcurrentDictionary<string, bool>> _killedDevicesByProtocol
            = new ConcurrentDictionary<Protocol, ConcurrentDictionary<string, bool>>();
        /// <summary>
        /// A protocol with no entry here counts as not killed, so IsAdapterKilled returns false
        /// until SetAdapterKillStatus is called for it.
        /// </summary>
        private readonly ConcurrentDictionary<Protocol, bool> _adapterKillStatus
            = new ConcurrentDictionary<Protocol, bool>();

        /// <summary>
        /// Marks a device as killed in this protocol
        /// </summary>
        public void AddDevice(Protocol protocol, string deviceId)
        {
            // A blank id is logged and ignored, never thrown, so callers get no signal that
            // nothing was recorded.
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return;
            }

            // The inner set is created lazily per protocol and compares ids ignoring case, so
            // "ABC" and "abc" are the same device.
            ConcurrentDictionary<string, bool> killedDevices = _killedDevicesByProtocol.GetOrAdd(protocol, _ => new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase));
            // Adding a device that is already killed leaves the set unchanged.
            killedDevices.TryAdd(deviceId, true);
        }

        /// <summary>
        /// Marks a device as no longer being killed in this protocol
        /// </summary>
        public void RemoveDevice(Protocol protocol, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return;
            }

            // If nothing was ever killed for this protocol, there is nothing to remove and the
            // call does nothing.
            if (_killedDevicesByProtocol.TryGetValue(protocol, out ConcurrentDictionary<string, bool> killedDevices))
            {
                killedDevices.TryRemove(deviceId, out _);
            }
        }

        /// <summary>
        /// Checks if a device is currently marked as killed
        /// </summary>
        public bool IsDeviceKilled(Protocol protocol, string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Logger.Error("Device id cannot be null or whitespace.");
                return false;
            }

            // Both lookups must hit. An unknown protocol or an unknown id both read as alive.
            return _killedDevicesByProtocol.TryGetValue(protocol, out ConcurrentDictionary<string, bool> killedDevices) &&
                   killedDevices.ContainsKey(deviceId);
        }

        /// <summary>
        /// Sets the kill status for a specific protocol adapter/server
        /// </summary>
        public void SetAdapterKillStatus(Protocol protocol, bool killed)
        {
            // The last write wins. Passing false keeps the entry but marks the adapter alive.
            _adapterKillStatus.AddOrUpdate(protocol, killed, (key, oldValue) => killed);
        }

        /// <summary>
        /// Checks if a protocol adapter/server is currently marked as killed
        /// </summary>
        public bool IsAdapterKilled(Protocol protocol)
        {
            return _adapterKillStatus.TryGetValue(protocol, out bool killed) && killed;
        }
    }
}
