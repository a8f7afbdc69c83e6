/*
 * Database row for one license: key, type, status, validity dates, enabled flag, device limit,
 * next check time and activation id.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class License : IDatabaseEntity
    {
        /// <summary>
        /// Id is the row key and is separate from the LicenseId value below.
        /// </summary>
        public int Id { get; set; }
        public int LicenseId { get; set; }
        public string Key { get; set; }
        public LicenseType Type { get; set; }
        public LicenseStatus Status { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
        public DateTimeOffset? UpdateDate { get; set; }
        public bool Enabled { get; set; }
        public int DeviceLimit { get; set; }
        public DateTimeOffset NextCheck { get; set; }
        public int ActivationId { get; set; }
        public string SFAssetReferenceId { get; set; }
    }
}
