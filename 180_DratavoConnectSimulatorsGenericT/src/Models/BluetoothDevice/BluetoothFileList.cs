/*
 * Models a JSON file listing: a "files" array of entries with Name, Path and Size, each keeping
 * its default when the JSON omits it.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.BluetoothDevice
{
    public class BluetoothFileList
    {
        [JsonPropertyName("files")]
        public List<FileItem> files { get; set; } = [];
    }

    public class FileItem
    {
        [JsonPropertyName("Name")]
        public string name { get; set; } = "file";

        [JsonPropertyName("Path")]
        public string path { get; set; } = "/home/DRATAVO/files/file";

        /// <summary>
        /// Nullable, so an explicit JSON null is kept as null instead of the default 400.
        /// </summary>
        [JsonPropertyName("Size")]
        public double? size { get; set; } = 400;
    }
}
