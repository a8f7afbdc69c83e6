/*
 * Tracks devices whose firmware is being updated and polls each one's firmware version on a
 * background PeriodicTimer loop. Polling continues until the version matches, differs, or runs out
 * of time, and the outcome is reported through OnFwUpdateCompleted. A device is registered with
 * TryAddDeviceToPendingUpdate and can be given one state machine. It is polled only after
 * StartPollingDeviceFwVersion arms it with a start time, an expected version and a deadline. The
 * version comes from the OnGetFwVersionStringAsync callback, and entries live in a concurrent
 * dictionary keyed by device id that both callers and the loop use.
 */
using System.Collections.Concurrent;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public class BaseFirmwareUpdateChecker<TMessageDef>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<BaseFirmwareUpdateChecker<TMessageDef>>();

        public delegate void OnFwUpdateCompletedDelegate(PendingFirmwareUpdateInfo info, bool success, bool timeout, string actualFw = null);
        public delegate Task<string> OnGetFwVersionStringAsyncDelegate(string apiId, TMessageDef msgDef, SettingsNG settings, string deviceId);

        public class PendingFirmwareUpdateInfo
        {
            public string ApiId { get; set; }
            public string DeviceId { get; set; }
            public string DeviceType { get; set; }
            public SettingsNG Settings { get; set; }
            public TMessageDef MsgDef { get; set; }
            public StateMachine<RestCustomStateMachines.FirmwareState, RestCustomStateMachines.FirmwareCommand, InputNG> StateMachine { get; set; }
            public string ExpectedFwVersion { get; set; }
            public DateTimeOffset Timeout { get; set; }
            public DateTimeOffset? StartPollAfter { get; set; }
            /// <summary>
            /// Fills only the alert fields that are still null. ApiInstanceId comes from
            /// Settings.ApiIpAddress, so Settings must be set.
            /// </summary>
            public void AssignMissingPropertiesToAlertMessage(InputNG alert)
            {
                alert.DeviceId ??= DeviceId;
                alert.ApiId ??= ApiId;
                alert.DeviceType ??= DeviceType;
                alert.ApiInstanceId ??= Settings.ApiIpAddress;
            }
        }

        public OnFwUpdateCompletedDelegate OnFwUpdateCompleted;
        public OnGetFwVersionStringAsyncDelegate OnGetFwVersionStringAsync;

        /// <summary>
        /// Keyed by device id, so each device has at most one pending update. An entry leaves only
        /// through RemoveDeviceFromPendingUpdate or a final result in the polling loop.
        /// </summary>
        private readonly ConcurrentDictionary<string, PendingFirmwareUpdateInfo> PendingFwUpdates = new();
        private PeriodicTimer Timer { get; set; }
        private int firmwareUpdateVersionCheckTimeoutInSeconds;

        public void Start(int fwUpdateVersionCheckIntervalInSeconds, int fwUpdateVersionCheckTimeoutInSeconds)
        {
            firmwareUpdateVersionCheckTimeoutInSeconds = fwUpdateVersionCheckTimeoutInSeconds;
            // The interval sets how often the loop wakes. The timeout value is kept for
            // StartPollingDeviceFwVersion, which turns it into a deadline.
            var interval = TimeSpan.FromSeconds(fwUpdateVersionCheckIntervalInSeconds);
            Log.Info($"Start Firmware update check with interval {interval}");

            Timer = new PeriodicTimer(interval);
            // The loop runs detached and ends when the timer is disposed or an exception escapes
            // it.
            _ = Task.Run(async () =>
            {
                await CheckPendingUpdateAsync().ConfigureAwait(false);
            });
        }

        public void Dispose()
        {
            OnFwUpdateCompleted = null;

            // Disposing the timer makes WaitForNextTickAsync return false, which ends the polling
            // loop.
            Timer?.Dispose();
        }

        public bool TryAddDeviceToPendingUpdate(string deviceId, string deviceType, string apiId,
            TMessageDef msgDef, SettingsNG settings)
        {
            var newInfo = new PendingFirmwareUpdateInfo
            {
                MsgDef = msgDef,
                Settings = settings,
                DeviceId = deviceId,
                DeviceType = deviceType,
                ApiId = apiId,
            };
            // Returns false if the device already has a pending entry, and leaves the existing
            // entry untouched.
            return PendingFwUpdates.TryAdd(deviceId, newInfo);
        }

        public bool TrySetStateMachine(string deviceId, StateMachine<RestCustomStateMachines.FirmwareState,
            RestCustomStateMachines.FirmwareCommand, InputNG> state)
        {
            if (PendingFwUpdates.TryGetValue(deviceId, out var info))
            {
                // A state machine can be attached only once. A second attempt is logged and
                // returns false, and an unknown device also returns false.
                if (info.StateMachine == null)
                {
                    info.StateMachine = state;
                    return true;
                }
                else
                {
                    Log.Error($"Device {deviceId} already has another state machine");
                }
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

        public void StartPollingDeviceFwVersion(
            string deviceId,
            string expectedFwVersion = null,
            DateTimeOffset? startAt = null)
        {
            if (PendingFwUpdates.TryGetValue(deviceId, out var info))
            {
                // Until this runs, an entry has no StartPollAfter, so it is neither polled nor
                // timed out.
                info.StartPollAfter = startAt ?? DateTimeOffset.UtcNow;
                info.ExpectedFwVersion = expectedFwVersion;
                // The deadline counts from this call, not from startAt. With a 600 s timeout and
                // startAt five minutes ahead, the device is polled for about 300 s before it times
                // out.
                info.Timeout = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(this.firmwareUpdateVersionCheckTimeoutInSeconds);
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

                while (await this.Timer.WaitForNextTickAsync().ConfigureAwait(false))
                {
                    if (!PendingFwUpdates.IsEmpty)
                    {
                        // Taken once per tick, so every device in the pass is compared against the
                        // same moment, even while version requests are being awaited.
                        DateTimeOffset currentTime = DateTimeOffset.UtcNow;
                        // Keys returns a snapshot, and TryGetValue re-checks each entry because it
                        // may have been removed since the snapshot was taken.
                        foreach (var deviceId in PendingFwUpdates.Keys)
                        {
                            if (PendingFwUpdates.TryGetValue(deviceId, out var info) && info.StartPollAfter.HasValue && info.StartPollAfter.Value < currentTime)
                            {
                                // Once past the deadline, the device is dropped and reported as a
                                // timeout without a final version request.
                                if (info.Timeout < currentTime)
                                {
                                    Log.Warn($"Timeout for device {deviceId}, expected {info.ExpectedFwVersion}");
                                    PendingFwUpdates.TryRemove(deviceId, out _);
                                    this.OnFwUpdateCompleted?.Invoke(info, false, true);
                                }
                                else
                                {
                                    try
                                    {
                                        Log.Debug($"Checking fw version for device {deviceId}. Expecting {info.ExpectedFwVersion}...");
                                        var ver = await OnGetFwVersionStringAsync.Invoke(info.ApiId, info.MsgDef, info.Settings, deviceId).ConfigureAwait(false);
                                        // An empty answer leaves the entry in place, so it is
                                        // asked again on the next tick until the deadline.
                                        if (string.IsNullOrEmpty(ver))
                                        {
                                            Log.Debug($"Fail to get fw version for device {deviceId}. Will retry.");
                                        }
                                        else if (string.IsNullOrEmpty(info.ExpectedFwVersion) || string.Equals(info.ExpectedFwVersion, ver, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Reached when no version was expected, in which case
                                            // any non-empty answer counts, or when the versions
                                            // match ignoring case, e.g. "V2.1" against "v2.1".
                                            Log.Info($"Firmware update completed. Device is now on version {ver}");
                                            PendingFwUpdates.TryRemove(deviceId, out _);
                                            this.OnFwUpdateCompleted?.Invoke(info, true, false, actualFw: ver);
                                        }
                                        else
                                        {
                                            Log.Info($"Firmware update checked. Expecting {info.ExpectedFwVersion} but device is now on version {ver}");
                                            // Each entry is removed before its callback runs, so
                                            // inside the callback UpdateIsPending is already false
                                            // for that device.
                                            PendingFwUpdates.TryRemove(deviceId, out _);
                                            this.OnFwUpdateCompleted?.Invoke(info, false, false, actualFw: ver);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing request is logged, and the device stays
                                        // pending for the next tick.
                                        Log.Error($"Exception checking firmware version for device {deviceId}", ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception reaching this point stops the polling loop for good.
                Log.Error($"Exception checking pending updates", ex);
            }
        }
    }
}
