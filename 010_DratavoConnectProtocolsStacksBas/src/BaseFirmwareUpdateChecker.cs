/*
 * Tracks devices that are waiting for a firmware update and polls each one's reported version on a
 * background loop until it changes, fails to change or times out. Entries live in a concurrent map
 * keyed by device id. The expected order is Start, then TryAddDeviceToPendingUpdate, then
 * StartPollingDeviceFwVersion to arm polling; an entry that is registered but not armed is skipped
 * by the loop. Each outcome removes the entry and reports through OnFwUpdateCompleted.
 * OnGetFwVersionStringAsync must be assigned before polling: when it is null, the call throws, the
 * per-device catch logs it, and the entry waits until it times out.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;


namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public class BaseFirmwareUpdateChecker<TMessageDef>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<BaseFirmwareUpdateChecker<TMessageDef>>();
        /// <summary>
        /// Per-device record that the caller and the polling loop share and change. No locking is
        /// used.
        /// </summary>
        public class PendingFirmwareUpdateInfo
        {
            public string ApiId { get; set; }
            public string DeviceId { get; set; }
            public string DeviceType { get; set; }
            public SettingsNG Settings { get; set; }
            public TMessageDef MsgDef { get; set; }
            public StateMachine<RestCustomStateMachines.FirmwareState, RestCustomStateMachines.FirmwareCommand, InputNG> StateMachine { get; set; }

            public string ExpectedFwVersion { get; set; }
            /// <summary>
            /// Set only when polling is armed. Until then it keeps its default value, which is
            /// never checked because StartPollAfter is still null.
            /// </summary>
            public DateTimeOffset Timeout { get; set; }
            /// <summary>
            /// Null means polling has not been armed, so the loop skips this entry.
            /// </summary>
            public DateTimeOffset? StartPollAfter { get; set; }
            public string PreviousVersion { get; set; }
            /// <summary>
            /// When this is null, a failed version read does not reschedule the entry, and it is
            /// retried on every tick.
            /// </summary>
            public double? PollBackoffFactor { get; set; } = null;
            /// <summary>
            /// The delay used for the next failed read. UpdateNextPollTime multiplies it by
            /// PollBackoffFactor after each failure.
            /// </summary>
            public double NextPollDelaySeconds { get; set; } = 0;

            /// <summary>
            /// Fills in only the alert fields that are still null, so values the alert already
            /// carries are kept. Settings must be non-null, because ApiIpAddress is read from it.
            /// </summary>
            public void AssignMissingPropertiesToAlertMessage(InputNG alert)
            {
                alert.DeviceId ??= DeviceId;
                alert.ApiId ??= ApiId;
                alert.DeviceType ??= DeviceType;
                alert.ApiInstanceId ??= Settings.ApiIpAddress;
            }
        }

        /// <summary>
        /// The loop uses three combinations: success true with the new version; success false and
        /// timeout false with the unchanged version; and timeout true with no version.
        /// </summary>
        public delegate void OnFwUpdateCompletedDelegate(PendingFirmwareUpdateInfo info, bool success, bool timeout, string actualFw = null);
        /// <summary>
        /// A null or empty result counts as a failed read, and the device is polled again later.
        /// </summary>
        public delegate Task<string> OnGetFwVersionStringAsyncDelegate(string apiId, TMessageDef msgDef, SettingsNG settings, string deviceId);

        public OnFwUpdateCompletedDelegate OnFwUpdateCompleted = null;
        public OnGetFwVersionStringAsyncDelegate OnGetFwVersionStringAsync = null;

        /// <summary>
        /// Keyed by device id, so each device can have only one pending update at a time.
        /// </summary>
        private ConcurrentDictionary<string, PendingFirmwareUpdateInfo> PendingFwUpdates { get; } = new ConcurrentDictionary<string, PendingFirmwareUpdateInfo>();
        private PeriodicTimer Timer { get; set; }

        /// <summary>
        /// Applied when a device is armed, not when it is added. Calling Start again changes only
        /// devices armed after that call.
        /// </summary>
        private int firmwareUpdateVersionCheckTimeoutInSeconds;

        public void Start(int fwUpdateVersionCheckIntervalInSeconds, int fwUpdateVersionCheckTimeoutInSeconds)
        {
            firmwareUpdateVersionCheckTimeoutInSeconds = fwUpdateVersionCheckTimeoutInSeconds;

            var fwUpdateVersionCheckInterval = TimeSpan.FromSeconds(fwUpdateVersionCheckIntervalInSeconds);
            Log.Info($"Start Firmware update check with interval {fwUpdateVersionCheckInterval}");

            // The loop is started without being awaited. Its first check runs one interval after
            // Start, not immediately.
            Timer = new PeriodicTimer(fwUpdateVersionCheckInterval);
            Task.Run(async () => { await CheckPendingUpdateAsync().ConfigureAwait(false); });
        }

        /// <summary>
        /// Disposing the PeriodicTimer makes WaitForNextTickAsync return false, which ends the
        /// loop. The callback is cleared first, so no completion is reported after this point.
        /// </summary>
        public void Dispose()
        {
            OnFwUpdateCompleted = null;
            Timer?.Dispose();
        }

        /// <summary>
        /// Returns false when the device is already pending. In that case the existing record, with
        /// its state machine and polling settings, is left unchanged.
        /// </summary>
        public bool TryAddDeviceToPendingUpdate(string deviceId, string deviceType, string apiId, TMessageDef msgDef, SettingsNG settings)
        {
            PendingFirmwareUpdateInfo info = new PendingFirmwareUpdateInfo()
            {
                MsgDef = msgDef,
                Settings = settings,
                DeviceId = deviceId,
                DeviceType = deviceType,
                ApiId = apiId
            };

            return PendingFwUpdates.TryAdd(deviceId, info);
        }

        /// <summary>
        /// Attaches a state machine only once per pending entry. Returns false when the device is
        /// not pending or already has a state machine; only the second case is logged.
        /// </summary>
        public bool TrySetStateMachine(string deviceId, StateMachine<RestCustomStateMachines.FirmwareState, RestCustomStateMachines.FirmwareCommand, InputNG> state)
        {
            if (PendingFwUpdates.TryGetValue(deviceId, out PendingFirmwareUpdateInfo info))
            {
                if (info.StateMachine == null)
                {
                    info.StateMachine = state;
                    return true;
                }

                Log.Error($"Device {deviceId} already has another state machine");
            }

            return false;
        }

        public void RemoveDeviceFromPendingUpdate(string deviceId)
        {
            PendingFwUpdates.TryRemove(deviceId, out _);
        }

        public bool UpdateIsPending(string deviceId)
        {
            return PendingFwUpdates.ContainsKey(deviceId);
        }

        /// <summary>
        /// Does nothing for a device that was not registered first. The timeout is counted from
        /// this call, not from startAt. For example, with a 300-second timeout and startAt ten
        /// minutes from now, the first check already finds the entry timed out.
        /// </summary>
        public void StartPollingDeviceFwVersion(string deviceId, string expectedFwVersion = null, string currentVersion = null, DateTimeOffset? startAt = default, double? pollBackoffFactor = default, int pollIntervalSeconds = 0)
        {
            if (PendingFwUpdates.TryGetValue(deviceId, out PendingFirmwareUpdateInfo info))
            {
                // Without startAt the entry becomes eligible immediately and is checked on the
                // next tick, because the loop compares with strict less-than against the tick's
                // time.
                info.StartPollAfter = startAt ?? DateTimeOffset.UtcNow;
                info.ExpectedFwVersion = expectedFwVersion;
                info.PreviousVersion = currentVersion;
                info.PollBackoffFactor = pollBackoffFactor;
                info.NextPollDelaySeconds = pollIntervalSeconds;
                info.Timeout = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(firmwareUpdateVersionCheckTimeoutInSeconds);

                Log.Debug($"Queued device {deviceId} to check for fw {expectedFwVersion} at {info.StartPollAfter}, timeout after {info.Timeout}");
            }
        }

        private async Task CheckPendingUpdateAsync()
        {
            try
            {
                if (Timer == null)
                {
                    return;
                }

                while (await Timer.WaitForNextTickAsync().ConfigureAwait(false))
                {
                    if (!PendingFwUpdates.IsEmpty)
                    {
                        DateTimeOffset currentTime = DateTimeOffset.UtcNow;

                        // Keys gives a snapshot, so devices added during this pass wait for the
                        // next tick. TryGetValue skips entries removed in the meantime.
                        foreach (string deviceId in PendingFwUpdates.Keys)
                        {
                            if (PendingFwUpdates.TryGetValue(deviceId, out PendingFirmwareUpdateInfo info))
                            {
                                if (info.StartPollAfter.HasValue && info.StartPollAfter.Value < currentTime)
                                {
                                    // The timeout is checked before polling, so a device past its
                                    // deadline is never read again. It is reported with timeout
                                    // true.
                                    if (info.Timeout < currentTime)
                                    {
                                        // Timed out waiting for confirmation of updated version
                                        Log.Warn($"Timeout for device {deviceId}, expected {info.ExpectedFwVersion}");
                                        // The entry is removed before the callback runs, so the
                                        // callback can register the same device again.
                                        PendingFwUpdates.TryRemove(deviceId, out PendingFirmwareUpdateInfo _);

                                        OnFwUpdateCompleted?.Invoke(info, false, true);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Log.Debug($"Checking fw version for device {deviceId}. Expecting {info.ExpectedFwVersion}...");
                                            // Devices are read one after another and each read is
                                            // awaited. A slow device delays the checks of the
                                            // devices after it in the same tick.
                                            string actualFwVersion = await OnGetFwVersionStringAsync.Invoke(info.ApiId, info.MsgDef, info.Settings, deviceId).ConfigureAwait(false);

                                            // After a failed read the entry stays pending. If
                                            // backoff is configured, the next check is pushed
                                            // back; otherwise it is retried on the next tick.
                                            if (string.IsNullOrEmpty(actualFwVersion))
                                            {
                                                UpdateNextPollTime(info, currentTime);
                                                Log.Debug($"Fail to get fw version for device {deviceId}. Will retry.");
                                                continue;
                                            }

                                            // Success means either no version was expected or the
                                            // reported version differs from PreviousVersion,
                                            // ignoring case. The expected version is never
                                            // compared with the actual one. For example, with
                                            // previous "1.2", expected "2.0" and actual "1.3",
                                            // success is reported with "1.3". A null
                                            // PreviousVersion always counts as changed.
                                            if (string.IsNullOrEmpty(info.ExpectedFwVersion) || !string.Equals(info.PreviousVersion, actualFwVersion, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                Log.Info($"Firmware update completed. Device is now on version {actualFwVersion}");
                                                PendingFwUpdates.TryRemove(deviceId, out PendingFirmwareUpdateInfo _);
                                                OnFwUpdateCompleted?.Invoke(info, true, false, actualFwVersion);
                                            }
                                            else
                                            {
                                                // An unchanged version ends tracking at once as a
                                                // failure. It is not retried until the timeout.
                                                Log.Info($"Firmware update checked. Expecting {info.ExpectedFwVersion} but device is now on version {actualFwVersion}");
                                                PendingFwUpdates.TryRemove(deviceId, out PendingFirmwareUpdateInfo _);
                                                OnFwUpdateCompleted?.Invoke(info, false, false, actualFwVersion);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // If the read throws, the entry keeps its
                                            // StartPollAfter and is read again on the next tick.
                                            // If the callback throws, the entry has already been
                                            // removed.
                                            Log.Error($"Exception checking firmware version for device {deviceId}", ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception that reaches this point ends the loop for good, and nothing
                // restarts it.
                Log.Error("Exception checking pending updates", e);
            }
        }

        /// <summary>
        /// Example: with a 5-second delay and factor 2, the first failure schedules the next read 5
        /// seconds later and sets the delay to 10. The next failure waits 10 seconds and sets it to
        /// 20. A factor below 1 shortens each wait.
        /// </summary>
        private static void UpdateNextPollTime(PendingFirmwareUpdateInfo info, DateTimeOffset currentTime)
        {
            if (!info.PollBackoffFactor.HasValue || info.NextPollDelaySeconds <= 0)
            {
                return;
            }

            info.StartPollAfter = currentTime + TimeSpan.FromSeconds(info.NextPollDelaySeconds);
            info.NextPollDelaySeconds *= info.PollBackoffFactor.Value;
        }
    }
}
