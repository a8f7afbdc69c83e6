/*
 * Link entity tying a firmware file to a model name kept as a plain string, with the file
 * navigation hidden from JSON.
 */
using Dratavo.Connect.ManagementServer.DataStructures;

using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles
{
    public class FirmwareFileToModel : IDatabaseEntity
    {
        public int Id { get; set; }

        public int FirmwareFileId { get; set; }

        public string Model { get; set; }

        [JsonIgnore]
        public virtual FirmwareFile FirmwareFile { get; set; }
    }
}
