/*
 * Keeps one pending certificate deployment per device in an in-memory cache and steps it through a
 * state machine as device alerts arrive. TryAddById creates the entry, TrySetStateMachine then
 * attaches the machine and reads the certificate type and purpose from its data, and MoveNextAsync
 * is called for each alert to run the action for the current state and advance. Failure, abort,
 * success and cache eviction all end in CompleteAndNotify, which raises OnCompleted behind the
 * entry's completion flag. It also drops the entry from the cache unless eviction already did.
 */
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

namespace Dratavo.Connect.Protocols.Stacks.Rest.StateMachines
{
    public class CustomCertificateDeployOrchestrator
    {
        /// <summary>
        /// Keyed by device id, so a device can have only one pending deployment at a time.
        /// </summary>
        private readonly IMemoryCache _pendingCertificateDeployments;
        private readonly ICustomCertificateDeployActions _actions;
        /// <summary>
        /// Used as both the absolute expiration and the timer-token delay when TryAddById gets no
        /// ttl.
        /// </summary>
        private readonly TimeSpan _absoluteExpirationDefault = TimeSpan.FromMinutes(10);
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<CustomCertificateDeployOrchestrator>();

        /// <summary>
        /// Raised from CompleteAndNotify with the pending info, a success flag, a human-readable
        /// message and an optional resource node.
        /// </summary>
        public event Action<PendingCertificateDeployInfo, bool /*success*/, string /*message*/, JsonNode /*resource|null*/> OnCompleted;

        public CustomCertificateDeployOrchestrator(ICustomCertificateDeployActions actions)
        {
            _actions                    = actions ?? throw new ArgumentNullException(nameof(actions));
            _pendingCertificateDeployments   = new MemoryCache(new MemoryCacheOptions());
        }

        public bool ExistsInCache(string deviceId)
        {
            return _pendingCertificateDeployments.TryGetValue(deviceId, out _);
        }

        public bool TryAddById(
            string deviceId, string deviceType, string operationId, string apiId,
            SettingsNG settings, TimeSpan? ttl = null)
        {
            // GetOrCreate runs the factory only when the key is absent, so this flag tells whether
            // this call made the entry; an existing deployment for the device makes the method
            // return false and leaves that entry untouched.
            var created = false;

            _ = _pendingCertificateDeployments.GetOrCreate(deviceId, entry =>
            {
                created = true;

                // Both operation ids start equal; MoveNextAsync later replaces CurrentOperationId
                // with the id of each new request.
                var info = new PendingCertificateDeployInfo
                {
                    ApiId                          = apiId,
                    DeviceId                       = deviceId,
                    OriginalTransactionOperationId = operationId,
                    CurrentOperationId             = operationId,
                    Settings                       = settings,
                    DeviceType                     = deviceType
                };

                ApplyOptions(entry, operationId, ttl);

                return info;
            });

            return created;
        }

        /// <summary>
        /// Needs an entry from TryAddById first; without one it logs and returns false.
        /// </summary>
        public bool TrySetStateMachine(string deviceId, StateMachine<EpsonCertificateState, EpsonCertificateCommand, JsonNode> state)
        {
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo info))
            {
                Log.Error($"Pending deployment for device {deviceId} not found.");
                return false;
            }

            if (info is null || info.StateMachine is not null)
            {
                Log.Error($"Device {deviceId} already has another state machine");
            }

            // The machine is attached before the data is parsed, so it stays attached even when a
            // parse below fails and false is returned.
            info.StateMachine = state;

            JsonNode data      = state.Data;
            // Missing or null tokens give a null string, which fails the Enum.TryParse checks that
            // follow.
            var certTypeStr    = data?.SelectToken("$.CertificateType")?.ToString()?.Trim();
            var certPurposeStr = data?.SelectToken("$.CertificatePurpose")?.ToString()?.Trim();

            // Matching ignores case, and Enum.TryParse also accepts numeric strings such as "1".
            if (!Enum.TryParse(certTypeStr, ignoreCase: true, out CertificateType certType))
            {
                Log.Error($"TrySetStateMachine: Invalid or missing CertificateType value '{certTypeStr}'. " +
                    $"Expected one of: {string.Join(", ", Enum.GetNames(typeof(CertificateType)))}");

                return false;
            }

            if (!Enum.TryParse(certPurposeStr, ignoreCase: true, out CertificatePurpose certPurpose))
            {
                Log.Error($"TrySetStateMachine: Invalid or missing CertificatePurpose value '{certPurposeStr}'. " +
                    $"Expected one of: {string.Join(", ", Enum.GetNames(typeof(CertificatePurpose)))}");

                return false;
            }

            info.CertificateType    = certType;
            info.CertificatePurpose = certPurpose;

            return true;
        }

        /// <summary>
        /// Returns false only when the device has no entry or the alert's operation id is not the
        /// expected one; true means the alert was consumed, whether the deployment advanced or was
        /// finalized.
        /// </summary>
        public async Task<bool> MoveNextAsync(string deviceId, string operationId, string operationResult, JsonNode input = null)
        {
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo info) || info is null)
            {
                return false;
            }

            // Case-insensitive match drops stale or unrelated alerts without touching the state.
            if (!string.Equals(info.CurrentOperationId, operationId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var sm = info.StateMachine;

            // A non-success result records the error and moves the machine with Error before
            // dispatching, so the switch below acts on the state Error leads to.
            if (operationResult != info.StateMachine.AlertTemplate.SuccessId)
            {
                Log.Error($"Operation result of received alert is not success for state '{sm.CurrentState}'");

                info.ErrorMessage = $"Operation result of received alert is not success for state '{sm.CurrentState}'.";

                sm.MoveNext(EpsonCertificateCommand.Error);
            }

            // Starts as Error with no operation id; any case that doesn't assign both ends in the
            // failure branch below.
            var nextOp = EpsonCertificateCommand.Error;
            string newOperationId = null;

            try
            {
                // Each action returns the next command plus the operation id of the request it
                // sent, which the next alert must carry.
                switch (sm.CurrentState)
                {
                    case EpsonCertificateState.FetchingCurrentList:
                        (nextOp, newOperationId) = await _actions.FetchCurrentListAsync(info, input);
                        break;
                    case EpsonCertificateState.DeletingExisting:
                        (nextOp, newOperationId) = await _actions.DeleteExistingIfFullAsync(info, input);
                        break;

                    case EpsonCertificateState.UploadingNew:
                        (nextOp, newOperationId) = await _actions.UploadNewAsync(info, input);
                        break;

                    case EpsonCertificateState.ExitSuccess:
                        CompleteAndNotify(info, true, $"Certificate '{info.CertificatePurpose} {info.CertificateType}' applied successfully.");
                        break;

                    case EpsonCertificateState.Completed:
                        // terminal: just notify success
                        CompleteAndNotify(info, true, $"Certificate '{info.CertificatePurpose} {info.CertificateType}' applied successfully.");
                        break;

                    default:
                        nextOp = EpsonCertificateCommand.Error;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error($"MoveNextAsync exception for device {deviceId} in state {sm.CurrentState}", e);

                // An earlier, more specific error message is kept over the exception text.
                if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                {
                    info.ErrorMessage = $"Unexpected error while handling state '{sm.CurrentState}': {e.Message}.";
                }

                nextOp = EpsonCertificateCommand.Error;
            }

            // A missing new operation id is treated as failure because no later alert could ever
            // match.
            if (nextOp == EpsonCertificateCommand.Error || string.IsNullOrEmpty(newOperationId))
            {
                if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                {
                    info.ErrorMessage = $"Unexpected error while handling state '{sm.CurrentState}'.";
                }

                CompleteAndNotify(info, false, info.ErrorMessage);

                return true;
            }

            // Updated before advancing so the next alert is compared against the request just
            // issued.
            info.CurrentOperationId = newOperationId;

            sm.MoveNext(nextOp);

            return true;
        }

        /// <summary>
        /// Explicit abort: completion removes the entry with reason Removed, which the eviction
        /// callback ignores.
        /// </summary>
        public bool TryRemoveById(string deviceId)
        {
            if (!_pendingCertificateDeployments.TryGetValue(deviceId, out PendingCertificateDeployInfo info))
            {
                return false;
            }

            CompleteAndNotify(info, false, "Pending Deployment was aborted");

            return true;
        }

        /// <summary>
        /// Passed straight to the actions object, which sends the device requests.
        /// </summary>
        public void AddConnection(Base.Communication.IConnection connection, Dratavo.Connect.Protocols.Utilities.PACommon.Connections.ConnectionType type)
        {
            _actions.AddConnection(connection, type);
        }

        private void ApplyOptions(ICacheEntry entry, string operationId, TimeSpan? ttl)
        {
            // Absolute expiration ensures no sliding resurrection.
            entry.AbsoluteExpirationRelativeToNow = ttl ?? _absoluteExpirationDefault;

            // A timed token evicts the entry at expiry even when the cache is not accessed again.
            entry.AddExpirationToken(new CancellationChangeToken(new CancellationTokenSource(ttl ?? _absoluteExpirationDefault).Token));

            // Runs on any eviction; the operationId captured from ApplyOptions appears only in the
            // error log.
            entry.RegisterPostEvictionCallback((key, value, reason, state) =>
            {
                try
                {
                    PendingCertificateDeployInfo c = value as PendingCertificateDeployInfo;

                    if (c is null)
                    {
                        return;
                    }

                    // Ignore explicit removals; we finalize via TryRemove path.
                    if (reason == EvictionReason.Removed)
                    {
                        return;
                    }

                    // An error already stored wins; otherwise Expired or TokenExpired give the
                    // timeout text and any other reason, e.g. Capacity, gives "Certificate
                    // deployment aborted (Capacity)."
                    var message = c.ErrorMessage ?? (
                        (reason == EvictionReason.Expired || reason == EvictionReason.TokenExpired)
                        ? "Timed out waiting for device response."
                        : $"Certificate deployment aborted ({reason}).");

                    // expired is true because the entry has already left the cache, so
                    // CompleteAndNotify must not remove it again.
                    CompleteAndNotify(c, false, message, null, expired: true);
                }
                catch (Exception ex)
                {
                    Log.Error($"Eviction callback threw for op {operationId}", ex);
                }
            }, state: operationId);
        }

        private void CompleteAndNotify(PendingCertificateDeployInfo info, bool success, string message, JsonNode resource = null, bool expired = false)
        {
            // ensure one-and-only-once completion
            if (info._completedFlag.SetValue(true))
            {
                return;
            }

            // notify orchestrator
            try
            {
                // Handler exceptions are logged and swallowed so the cache removal below still
                // runs.
                OnCompleted?.Invoke(info, success, message, resource);
            }
            catch (Exception ex)
            {
                Log.Error("OnCompleted handler threw", ex);
            }

            if (!expired)
            {
                // finally, remove from cache
                try
                {
                    // Removal fires the eviction callback with reason Removed, which returns
                    // early, so no second notification comes from it.
                    _pendingCertificateDeployments.Remove(info.DeviceId);
                }
                catch (Exception ex)
                {
                    Log.Warn($"Remove after finalize failed for {info.DeviceId}", ex);
                }
            }
        }
    }
}
