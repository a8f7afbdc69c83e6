using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.IoT.ManagementServer.DataStructures.HistoricalData
{
    /// <summary>
    /// Device disposition data stored in ManagementServer domain DB
    /// </summary>
    public class HistoricalDataModel
    {
        /// <summary>
        /// Disposition record identifier
        /// </summary>
        public long Id;

        /// <summary>
        /// Disposition record timestamp
        /// </summary>
        public DateTimeOffset TimeStamp;

        /// <summary>
        /// Device's identifier
        /// </summary>
        public int DeviceId;

        /// <summary>
        /// Device's type identifier
        /// </summary>
        public int DeviceTypeId;

        /// <summary>
        /// Device's name
        /// </summary>
        public string DeviceName;

        /// <summary>
        /// Device's status
        /// </summary>
        public int DeviceStatus;

        /// <summary>
        /// Device's rule identifier
        /// </summary>
        public int? RuleId;

        /// <summary>
        /// Device's state lite
        /// </summary>
        public string StateLite;

        /// <summary>
        /// Device's group name
        /// </summary>
        public string GroupName;

        /// <summary>
        /// Device's connection name
        /// </summary>
        public string ProtocolInstanceName;

        /// <summary>
        /// Device's protocol adapter name
        /// </summary>
        public string ProtocolAdapterName;

    }
}
