namespace Dratavo.HelpDesk.Service.Contracts.Snapshot
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A snapshot of one device: the raw sections read from the management server (by section key) and the
    /// sections built from them for display.
    /// </summary>
    public class SnapshotModel
    {
        public int SnapshotId { get; set; }

        public string DeviceId { get; set; }

        public string Kind { get; set; }

        public string Family { get; set; }

        public string McDeviceId { get; set; }

        public int? McConnectionId { get; set; }

        public DateTime SnapshotDate { get; set; }

        public bool IsSaved { get; set; }

        public Dictionary<string, string> RawData { get; set; }

        public Dictionary<string, SnapshotSection> Sections { get; set; } = new Dictionary<string, SnapshotSection>();

        /// <summary>
        /// A snapshot that is not saved expires when it is older than the given number of hours.
        /// </summary>
        public bool IsExpired(int expiryIntervalHours)
        {
            return !IsSaved && SnapshotDate.AddHours(expiryIntervalHours) < DateTime.Now;
        }

        public override string ToString()
        {
            return SnapshotId + " (device " + DeviceId + ", " + SnapshotDate.ToString("o") + ")";
        }
    }
}
