/*
 * Tracks at most one pending certificate deployment per device id in a private in-memory cache and
 * drives its state machine as device alerts arrive. A caller creates the entry with TryAddById,
 * then attaches the machine with TrySetStateMachine, which also reads the certificate type and
 * purpose from the machine's data. Each later MoveNextAsync whose operation id matches runs the
 * action for the current state, stores the next operation id and advances the machine. Success,
 * failure, abort and expiry all end in CompleteAndNotify, which raises OnCompleted once per entry.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

using BlushingPenguin.JsonPath;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

namespace Dratavo.IoT.Protocols.Stacks.Rest.StateMachines
{
    public class CustomCertificateDeployOrchestrator
    {
        private readonly IMemoryCache _pendingCertificateDeployments;
        private readonly ICustomCertificateDeployActions _actions;
        /// <summary>
        /// Receives the deployment, a success flag, a message and a resource, which is null for
        /// every call made in this class.
        /// </summary>
        public event Action<PendingCertificateDeployInfo, bool, string, JsonNode> OnCompleted;

        /// <summary>
        /// Used for both the absolute expiration and the timed token when no ttl is given, so an
        /// entry lives ten minutes by default.
        /// </summary>
        private readonly TimeSpan _absoluteExpirationDefault = TimeSpan.FromMinutes(10);

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<CustomCertificateDeployOrchestrator>();

        public CustomCertificateDeployOrchestrator(ICustomCertificateDeployActions actions)
        {
            _actions = actions ?? throw new ArgumentNullException(nameof(actions));
            _pendingCertificateDeployments = new MemoryCache(new MemoryCacheOptions());
        }

        public bool ExistsInCache(string deviceId)
        {
            return _pendingCertificateDeployments.TryGetValue(deviceId, out _);
        }

        /// <summary>
        /// GetOrCreate runs the factory only when the device id is absent, so created is true just
        /// for a new entry; if a deployment already exists, its data is kept and false is returned.
        /// </summary>
        public bool TryAddById(string deviceId, string deviceType, string operationId, string apiId, SettingsNG settings, TimeSpan? ttl = null)
        {
            bool created = false;
            _ = _pendingCertificateDeployments.GetOrCreate(deviceId, entry =>
            {
                created = true;
                var info = new PendingCertificateDeployInfo
                {
                    ApiId = apiId,
                    DeviceId = deviceId,
                    OriginalTransactionOperationId = operationId,
                    CurrentOperationId = operationId,
                    Settings = settings,
                    DeviceType = deviceType
                };
                ApplyOptions(entry, operationId, ttl);
                return info;
            });
            return created;
        }

        public bool TrySetStateMachine(string deviceId, StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode> state)
        {
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo? info))
            {
                Log.Error($"Pending deployment for device {deviceId} not found.");
                return false;
            }
            if (info == null || info.StateMachine != null)
            {
                Log.Error($"Device {deviceId} already has another state machine");
            }
            info!.StateMachine = state;

            // Type and purpose come from the machine's JSON data, trimmed and parsed ignoring
            // case: a CertificateType of " ca " and a CertificatePurpose of "SslTls" give CA and
            // SSLTLS, while a missing token gives null, which fails the parse.
            JsonNode? data = state.Data;

            // Certificate Type
            string? type = data?.SelectToken("$.CertificateType", false)?.ToString()?.Trim();
            if (!Enum.TryParse(type, ignoreCase: true, out CertificateType enumType))
            {
                Log.Error($"TrySetStateMachine: Invalid or missing CertificateType value '{type}'. " +
                    $"Expected one of: {string.Join(", ", Enum.GetNames(typeof(CertificateType)))}"
                );
                return false;
            }

            // Certificate Purpose
            string? purpose = data?.SelectToken("$.CertificatePurpose", false)?.ToString()?.Trim();
            if (!Enum.TryParse(purpose, ignoreCase: true, out CertificatePurpose enumPurpose))
            {
                Log.Error($"TrySetStateMachine: Invalid or missing CertificatePurpose value '{purpose}'. " +
                    $"Expected one of: {string.Join(", ", Enum.GetNames(typeof(CertificatePurpose)))}"
                );
                return false;
            }

            // Both are assigned only after both parse, so a false return leaves the machine
            // attached with the earlier type and purpose values.
            info.CertificateType = enumType;
            info.CertificatePurpose = enumPurpose;

            return true;
        }

        public async Task<bool> MoveNextAsync(string deviceId, string operationId, string operationResult, JsonNode? input = null)
        {
            // Alerts for a device with no pending entry, or whose operation id differs from the
            // one last issued (compared ignoring case), return false and change nothing.
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo? info) || info == null)
            {
                return false;
            }

            if (!string.Equals(info.CurrentOperationId, operationId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var sm = info.StateMachine!;

            // A non-success alert records the error and fires Failed on the machine; the switch
            // below then acts on whatever state that transition leaves.
            if (operationResult !=
                info.StateMachine.AlertTemplate.SuccessId)
            {
                Log.Error($"Operation result of received alert is not success for state '{sm.CurrentState}'");
                info.ErrorMessage = $"Operation result of received alert is not success for state '{sm.CurrentState}'.";
                sm.MoveNext(EpsonCertificateCommand.Failed, null);
            }

            // Next starts as Failed, so any state that sets no command, including the two terminal
            // ones, reaches the failure branch below.
            EpsonCertificateCommand next = EpsonCertificateCommand.Failed;
            string? newOperationId = null;

            try
            {
                // Each action returns the command to fire and the operation id that the device's
                // next alert must carry.
                switch (sm.CurrentState)
                {
                    case EpsonCertificateState.FetchCurrentList:
                        (next, newOperationId) = await _actions.FetchCurrentListAsync(info, input);
                        break;

                    case EpsonCertificateState.DeleteExistingIfFull:
                        (next, newOperationId) = await _actions.DeleteExistingIfFullAsync(info, input);
                        break;

                    case EpsonCertificateState.UploadNew:
                        (next, newOperationId) = await _actions.UploadNewAsync(info, input);
                        break;

                    case EpsonCertificateState.ApplySucceeded:
                        // Terminal states notify here; the failure branch below then calls
                        // CompleteAndNotify again, which the completed flag turns into a no-op.
                        CompleteAndNotify(info, true,
                            $"Certificate '{info.CertificatePurpose} {info.CertificateType}' applied successfully.");
                        break;

                    case EpsonCertificateState.ApplyFailed:
                        CompleteAndNotify(info, false,
                            info.ErrorMessage ?? $"Certificate '{info.CertificatePurpose} {info.CertificateType}' apply failed.");
                        break;

                    default:
                        next = EpsonCertificateCommand.Failed;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error($"MoveNextAsync exception for device {deviceId} in state {sm.CurrentState}", e);

                // An earlier, more specific error message is kept rather than replaced by the
                // exception text.
                if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                {
                    info.ErrorMessage = $"Unexpected error while handling state '{sm.CurrentState}': {e.Message}.";
                }

                next = EpsonCertificateCommand.Failed;
            }

            // An empty new operation id also counts as failure, because no later alert could match
            // it; the alert was still handled, so true is returned.
            if (next == EpsonCertificateCommand.Failed || string.IsNullOrEmpty(newOperationId))
            {
                if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                {
                    info.ErrorMessage = $"Unexpected error while handling state '{sm.CurrentState}'.";
                }
                CompleteAndNotify(info, false, info.ErrorMessage);
                return true;
            }

            // The next alert must carry this id, or the operation id check above ignores it.
            info.CurrentOperationId = newOperationId!;

            sm.MoveNext(next, null);

            return true;
        }

        /// <summary>
        /// Reports a still-pending deployment as aborted and removes it; returns false when the
        /// device has none.
        /// </summary>
        public bool TryRemoveById(string deviceId)
        {
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo? info))
            {
                return false;
            }
            CompleteAndNotify(info!, false, "Pending Deployment was aborted");
            return true;
        }

        public void AddConnection(IConnection connection, ConnectionType type)
        {
            _actions.AddConnection(connection, type);
        }

        /// <summary>
        /// The absolute expiration and the cancellation token use the same span; for example, a
        /// null ttl sets both to ten minutes.
        /// </summary>
        private void ApplyOptions(ICacheEntry entry, string operationId, TimeSpan? ttl)
        {
            entry.AbsoluteExpirationRelativeToNow = ttl ?? _absoluteExpirationDefault;

            // A timed token evicts the entry at expiry even when the cache is not accessed again.
            entry.AddExpirationToken(new CancellationChangeToken(new CancellationTokenSource(ttl ?? _absoluteExpirationDefault).Token));

            // Reports deployments that leave the cache other than by explicit removal, such as by
            // expiry or token expiry, as failures.
            entry.RegisterPostEvictionCallback((key, value, reason, state) =>
            {
                try
                {
                    var info = value as PendingCertificateDeployInfo;
                    if (info == null) return;

                    // Removed comes from CompleteAndNotify's own Remove call, after the
                    // notification was already sent.
                    if (reason == EvictionReason.Removed) return;

                    // A stored error message wins; otherwise expiry gives a timeout text and any
                    // other reason is named in the message.
                    string message = info.ErrorMessage ??
                        ((reason == EvictionReason.Expired || reason == EvictionReason.TokenExpired)
                            ? $"Timed out waiting for device response."
                            : $"Certificate deployment aborted ({reason}).");

                    // expired is true so CompleteAndNotify does not try to remove an entry the
                    // cache has already evicted.
                    CompleteAndNotify(info, false, message, expired: true);
                }
                catch (Exception ex)
                {
                    Log.Error($"Eviction callback threw for op {operationId}", ex);
                }
            }, operationId);
        }

        private void CompleteAndNotify(PendingCertificateDeployInfo info, bool success, string? message, JsonNode? resource = null, bool expired = false)
        {
            // Later calls for the same deployment stop here once the completed toggle has been
            // set.
            if (info._completedFlag.SetValue(true))
                return;

            // A throwing handler is logged and swallowed so that the entry is still removed.
            try { OnCompleted?.Invoke(info, success, message!, resource); }
            catch (Exception e) { Log.Error("OnCompleted handler threw", e); }

            if (!expired)
            {
                // This removal fires the eviction callback with reason Removed, which the callback
                // ignores.
                try { _pendingCertificateDeployments.Remove(info.DeviceId!); }
                catch (Exception e) { Log.Warn($"Remove after finalize failed for {info.DeviceId}", e); }
            }
        }
    }
}
