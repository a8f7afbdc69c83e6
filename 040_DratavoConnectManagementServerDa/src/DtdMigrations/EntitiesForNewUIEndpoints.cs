/*
 * Shapes the selectedColumnsDeviceGrid user preference for System.Text.Json: named sets, each
 * holding columns with a name, an id and a numeric type, under lower-case JSON names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Database.DtdMigrations
{
    public class SelectedColumnsDeviceGrid
    {
        [JsonPropertyName("sets")]
        public List<ColumnDeviceGridSet> Sets { get; set; }
    }

    public class ColumnDeviceGridSet
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("columns")]
        public List<ColumnDeviceGrid> Columns { get; set; }
    }

    public class ColumnDeviceGrid
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// The properties migrator renames this value and then removes duplicate columns within a
        /// set by it.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("type")]
        public int Type { get; set; }
    }
}
