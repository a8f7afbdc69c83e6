/*
 * Carries a data file from a protocol adapter for a device, tagged with the request, rule and user
 * that asked for it.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.TransactionEngine.Communication
{
    public class DataFileMessage
    {
        public DataFileType DataFile { get; set; }

        public string? DeviceInternalId { get; set; }

        public string? ProtocolAdapterInternalId { get; set; }

        public uint RequestId { get; set; }

        public int? RuleId { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// Optional string inputs that came with the originating request.
        /// </summary>
        public Dictionary<string, string>? RequestInputs { get; set; }
    }
}
