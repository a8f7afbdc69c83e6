using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// The adapter's side of the SNMP agents: get and set requests (read community ApiKey, write community
    /// ApiSecret) with the definition's timeout and retries, and the trap listeners, whose traps go to the
    /// listeners added here.
    /// </summary>
    public class SnmpConnection : IConnection
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used as a concurrent set whose values are ignored. Adding a listener twice keeps one
        /// entry, and traps can be delivered while listeners change.
        /// </summary>
        private readonly ConcurrentDictionary<IMessageHandler, byte> listeners = new();

        private SnmpEngine Engine { get; set; }

        public void Init()
        {
            // Must run before Start and before any configuration, because Engine is null until
            // then. Close tolerates the null.
            Engine = new SnmpEngine { SnmpTrapHandlerFunc = OnTrapReceivedAsync };
        }

        public void Start()
        {
            Engine.Start();
        }

        public void Close()
        {
            Engine?.Stop();
        }

        /// <summary>
        /// The event name, callback and priority are ignored. Each listener gets every trap if it
        /// handles IncomingSnmpTrap.
        /// </summary>
        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
        {
            listeners[listener] = 0;
        }

        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
            listeners.TryRemove(listener, out _);
        }

        private async Task OnTrapReceivedAsync(IncomingSnmpTrap trap)
        {
            // Listeners are awaited one after another, so an exception from one skips the rest for
            // that trap.
            foreach (var listener in listeners.Keys.OfType<IMessageHandler<IncomingSnmpTrap>>())
            {
                await listener.HandleMessageAsync(trap, this).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Accepts traps with the agents' read community and listens on their trap ports. In validation mode
        /// nothing is bound.
        /// </summary>
        public void ConfigureTrapListenerForNewSettings(IEnumerable<SnmpSettings> settings)
        {
            if (SnmpStateObject.Instance.IsRunningInValidationMode)
            {
                return;
            }

            foreach (var snmpSettings in settings)
            {
                if (!string.IsNullOrEmpty(snmpSettings.ApiKey))
                {
                    // An empty read community is not registered.
                    Engine.AddCommunityString(snmpSettings.ApiKey);
                }

                try
                {
                    // Binds on all interfaces. A port that cannot be bound is logged, and the
                    // remaining agents are still set up.
                    Engine.StartListeningIfNeeded(new IPEndPoint(IPAddress.Any, snmpSettings.TrapPort));
                }
                catch (SocketException ex)
                {
                    Log.Error($"Cannot listen for traps of {snmpSettings.ApiIpAddress} on port {snmpSettings.TrapPort}", ex);
                }
            }
        }

        /// <summary>
        /// Stops accepting the removed agent's community and listening on its trap port when no remaining agent
        /// uses them.
        /// </summary>
        public void ConfigureTrapListenerForRemovedSettings(IList<SnmpSettings> remainingSettings, SnmpSettings removedSettings)
        {
            // Excluded by reference, so remainingSettings may still hold the removed object.
            // Another object with equal values still counts as a user of the community and port.
            var others = remainingSettings.Where(s => !ReferenceEquals(s, removedSettings)).ToList();
            // Communities are compared case-sensitively.
            if (!string.IsNullOrEmpty(removedSettings.ApiKey) && others.All(s => s.ApiKey != removedSettings.ApiKey))
            {
                Engine.RemoveCommunityString(removedSettings.ApiKey);
            }

            // A trap port still used by another agent stays open.
            if (others.All(s => s.TrapPort != removedSettings.TrapPort))
            {
                Engine.StopListening(removedSettings.TrapPort);
            }
        }

        public Task<SnmpActionResult> GetAsync(SnmpMessage msgDef, SnmpSettings settings, IList<Variable> variables, string deviceId, TimeSpan? timeout = null)
        {
            return SendRequestAsync(msgDef, settings, variables, deviceId, timeout, true);
        }

        public Task<SnmpActionResult> SetAsync(SnmpMessage msgDef, SnmpSettings settings, IList<Variable> variables, string deviceId, TimeSpan? timeout = null)
        {
            return SendRequestAsync(msgDef, settings, variables, deviceId, timeout, false);
        }

        /// <summary>
        /// Gets the definition's payload from the agent and builds the device from the answer; null when the agent
        /// does not answer or the answer has no device id.
        /// </summary>
        public async Task<DiscoveredDevice> DiscoverDeviceAsync(SnmpMessage discoverDef, SnmpSettings settings)
        {
            // Null entries are dropped. With no payload, only the device id OID is requested.
            var variables = discoverDef.GetRequestConstantPayloadVariableList?.Where(v => v != null).ToList();
            if (variables == null || variables.Count == 0)
            {
                variables = [new Variable(SnmpOidCache.GetObjectIdentifierFromDotted(discoverDef.DeviceIdPath))];
            }

            // There is no device id yet, so null is passed.
            var result = await GetAsync(discoverDef, settings, variables, null).ConfigureAwait(false);
            return result?.Variables == null ? null : GetDiscoveredDeviceFromResult(result.Variables, discoverDef, settings);
        }

        /// <summary>
        /// The device id is the value at DeviceIdPath and the type the value at DeviceTypePath, formatted by the
        /// definition.
        /// </summary>
        public DiscoveredDevice GetDiscoveredDeviceFromResult(IList<Variable> variables, SnmpMessage discoverDef, SnmpSettings settings)
        {
            var deviceId = GetValueString(variables, discoverDef.DeviceIdPath);
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                Log.Warn($"No device id ({discoverDef.DeviceIdPath}) in the answer of {settings.ApiIpAddress}");
                return null;
            }

            var deviceModel = GetValueString(variables, discoverDef.DeviceTypePath);
            // Without a type value the device type is null rather than formatted.
            var deviceType = deviceModel == null ? null : discoverDef.FormatDeviceType(deviceModel);
            return new DiscoveredDevice(deviceId, deviceType) { ApiInstanceAddress = settings.ApiIpAddress };
        }

        public async Task<string> GetFirmwareVersionAsync(SnmpMessage msgDef, SnmpSettings settings, string deviceId)
        {
            // A definition without this OID is not queried and yields null.
            if (string.IsNullOrWhiteSpace(msgDef.DeviceFirmwareVersionPath))
            {
                Log.Error($"Definition {msgDef.Name} has no firmware version OID");
                return null;
            }

            var result = await GetAsync(msgDef, settings, [new Variable(SnmpOidCache.GetObjectIdentifierFromDotted(msgDef.DeviceFirmwareVersionPath))], deviceId).ConfigureAwait(false);
            return result?.Variables == null ? null : GetValueString(result.Variables, msgDef.DeviceFirmwareVersionPath);
        }

        private static string GetValueString(IList<Variable> variables, string dottedOid)
        {
            if (string.IsNullOrWhiteSpace(dottedOid))
            {
                return null;
            }

            var oid = SnmpOidCache.GetObjectIdentifierFromDotted(dottedOid);
            // The first variable with exactly this OID is used. A missing variable, or data with
            // no mapped value, gives null.
            var variable = variables.FirstOrDefault(v => v.Id.Equals(oid));
            return variable == null ? null : SnmpTypeMapping.CreateValueFromSnmpData(variable.Data)?.ToString();
        }

        /// <summary>
        /// Each attempt waits the definition's Timeout seconds; there are NumberOfRetries more attempts after the
        /// first, all within the transport timeout when one is given. An error status from the agent is a
        /// protocol error and is not retried.
        /// </summary>
        private async Task<SnmpActionResult> SendRequestAsync(SnmpMessage msgDef, SnmpSettings settings, IList<Variable> variables, string deviceId, TimeSpan? timeout, bool isGet)
        {
            // Get uses ApiKey and set uses ApiSecret. A missing one is sent as an empty community
            // rather than failing here.
            var community = new OctetString((isGet ? settings.ApiKey : settings.ApiSecret) ?? string.Empty);
            // Without a transport timeout, only the retry count limits the total time.
            var deadline = timeout.HasValue ? DateTimeOffset.UtcNow + timeout.Value : DateTimeOffset.MaxValue;
            IPEndPoint endpoint;
            try
            {
                // A resolution failure is returned as a protocol error, so it is never retried.
                endpoint = new IPEndPoint(await ResolveAddressAsync(settings.ApiIpAddress).ConfigureAwait(false), settings.Port);
            }
            catch (Exception ex)
            {
                Log.Error($"Cannot resolve the address {settings.ApiIpAddress} of device {deviceId}", ex);
                return new SnmpActionResult { ProtocolError = true };
            }

            // attempt runs from 0 to NumberOfRetries, so 2 retries make 3 attempts. A negative
            // count still gives one attempt.
            for (int attempt = 0; attempt <= Math.Max(0, msgDef.NumberOfRetries); attempt++)
            {
                var remaining = deadline - DateTimeOffset.UtcNow;
                if (remaining <= TimeSpan.Zero)
                {
                    break;
                }

                // Each attempt gets at least 1 second, cut to what is left before the deadline.
                // For example, Timeout 5, 3 attempts and a 12 s transport timeout give 5, 5 and 2
                // seconds.
                var attemptTimeout = TimeSpan.FromSeconds(Math.Max(1, msgDef.Timeout));
                using var cts = new CancellationTokenSource(remaining < attemptTimeout ? remaining : attemptTimeout);
                try
                {
                    var result = isGet
                        ? await Messenger.GetAsync(settings.SnmpVersion, endpoint, community, variables, cts.Token).ConfigureAwait(false)
                        : await Messenger.SetAsync(settings.SnmpVersion, endpoint, community, variables, cts.Token).ConfigureAwait(false);
                    return new SnmpActionResult { Variables = result };
                }
                catch (OperationCanceledException)
                {
                    // Cancellation means no answer in time, and the next attempt follows.
                    Log.Warn($"{msgDef.Name}: no answer from {endpoint} (device {deviceId}), attempt {attempt + 1}");
                }
                catch (ErrorException ex)
                {
                    // The agent answered with an error status; asking again would give the same
                    // answer.
                    Log.Warn($"{msgDef.Name}: {endpoint} (device {deviceId}) answered {ex.Message}");
                    return new SnmpActionResult { ProtocolError = true };
                }
                catch (SocketException ex)
                {
                    // A socket error is retried like a missing answer.
                    Log.Warn($"{msgDef.Name}: {endpoint} (device {deviceId}) cannot be reached: {ex.SocketErrorCode}");
                }
            }

            // Reached when every attempt failed or the deadline passed. Socket errors are reported
            // as a timeout here too.
            return new SnmpActionResult { Timeout = true };
        }

        private static async Task<IPAddress> ResolveAddressAsync(string address)
        {
            if (IPAddress.TryParse(address, out var ipAddress))
            {
                return ipAddress;
            }

            var addresses = await Dns.GetHostAddressesAsync(address).ConfigureAwait(false);
            // IPv4 is preferred, otherwise the first address is used. An empty result throws from
            // First, and the caller reports that as a protocol error.
            return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();
        }
    }
}
