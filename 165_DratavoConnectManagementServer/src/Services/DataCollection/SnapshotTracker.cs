using System.Diagnostics;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection
{
    /// <summary>
    /// Keeps track of if custom query snapshots need to be taken for a particular device
    /// </summary>
    internal class SnapshotTracker
    {
        /// <summary>
        /// Per-device record of the rule and rule version last snapshotted and the stopwatch minute
        /// after which the daily snapshot is due again.
        /// </summary>
        internal class SnapshotInfo
        {
            internal int ruleId;
            internal int ruleVersion;
            internal double nextSnapshotTimeMinutes;
        }

        private Dictionary<int, SnapshotInfo> deviceToInfo;
        private Dictionary<int, int> ruleVersions;
        /// <summary>
        /// Static, so every tracker measures due times against the same process-wide clock; times
        /// are minutes since the process started.
        /// </summary>
        private static Stopwatch snapShotTimer = Stopwatch.StartNew();
        /// <summary>
        /// One day: 24 * 60 = 1440 minutes between time-based snapshots.
        /// </summary>
        private const int snapshotTimeMinutes = 1440;

        public SnapshotTracker()
        {
            deviceToInfo = new Dictionary<int, SnapshotInfo>();
            ruleVersions = new Dictionary<int, int>();
        }

        /// <summary>
        /// Should be called if the rule is changed
        /// </summary>
        /// <param name="ruleId"></param>
        public void IncrementRuleVersion(int ruleId)
        {
            if (!ruleVersions.ContainsKey(ruleId))
            {
                // A rule seen for the first time starts at version 1 after the increment below, so
                // it differs from the default 0 in a fresh SnapshotInfo.
                ruleVersions[ruleId] = 0;
            }
            ruleVersions[ruleId]++;
        }

        /// <summary>
        /// Resets the next snapshot time, should be called each time the snapshot is taken
        /// </summary>
        public void DeviceNeedsSnapshot(int deviceId)
        {
            if (deviceToInfo.ContainsKey(deviceId))
            {
                // Dropping the entry makes the next DoesDeviceNeedSnapshot call build a fresh
                // record, which forces a snapshot.
                deviceToInfo.Remove(deviceId);
            }
        }

        /// <summary>
        /// Checks our cached data to see if the device should have a snapshot taken
        /// </summary>
        public bool DoesDeviceNeedSnapshot(int deviceId, int ruleId)
        {
            if (!deviceToInfo.ContainsKey(deviceId))
            {
                // A new record has rule 0, version 0 and due time 0, so the first check returns
                // true unless rule id and version are both 0 and under a minute has passed.
                deviceToInfo[deviceId] = new SnapshotInfo();
            }
            // Throws KeyNotFoundException unless IncrementRuleVersion was called for this rule at
            // least once.
            int ruleVersion = ruleVersions[ruleId];
            SnapshotInfo info = deviceToInfo[deviceId];
            // A snapshot is due when the device switches rules, the rule's version moved on, or
            // the day has passed.
            if (info.ruleId != ruleId || info.ruleVersion != ruleVersion || snapShotTimer.Elapsed.TotalMinutes > info.nextSnapshotTimeMinutes)
            {
                info.ruleId = ruleId;
                info.ruleVersion = ruleVersion;
                // Example: at 30.5 minutes elapsed the next time-based snapshot falls at 1470.5
                // minutes.
                info.nextSnapshotTimeMinutes = snapShotTimer.Elapsed.TotalMinutes + snapshotTimeMinutes;
                return true;
            }
            return false;

        }

    }
}
