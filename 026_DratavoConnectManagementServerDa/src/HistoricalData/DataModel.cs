using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.HistoricalData
{
    /// <summary>
    /// A device's state row as the data reports show it.
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// Public fields, not properties, so a serializer or binder that reads only properties will
        /// not see them.
        /// </summary>
        public DateTimeOffset TimeStamp;
        public int DeviceId;
        public int DeviceTypeId;
        public string DeviceTypeName;
        public string DeviceName;
        public int DeviceStatus;
        public int DeviceComplianceStatus;
        public string GroupName;
        public string ProtocolInstanceName;
        public string ProtocolAdapterName;
        public int ProtocolId;
        public string ProtocolName;
        public string ActiveIpAddress;
        /// <summary>
        /// These time stamps are nullable, unlike TimeStamp, so any of them may be absent on a row.
        /// </summary>
        public DateTimeOffset? LastConnectionCheckTime;
        public DateTimeOffset? LastConnectionUpdateTime;
        public DateTimeOffset? LastSeenTime;
        public DateTimeOffset? LastUpdate;
        public bool NewFirmwareAvailable;
    }
}
