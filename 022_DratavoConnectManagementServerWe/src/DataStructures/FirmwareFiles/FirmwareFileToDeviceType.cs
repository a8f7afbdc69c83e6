/*
 * Link entity joining a firmware file to a device type by their ids.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles
{
    public class FirmwareFileToDeviceType : IDatabaseEntity
    {
        public int Id { get; set; }

        public int FirmwareFileId { get; set; }

        public int DeviceTypeId { get; set; }

        /// <summary>
        /// This JsonIgnore comes from Newtonsoft.Json, so it applies only to Newtonsoft
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public virtual FirmwareFile FirmwareFile { get; set; }
        [JsonIgnore]
        public virtual DeviceType DeviceType { get; set; }
    }
}
