/*
 * Models the JSON of the selectedColumnsDeviceGrid user preference as sets of named columns.
 * DtdPropertiesMigrator deserializes a preference into these types, renames column ids and
 * serializes the result back.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrations
{
#nullable disable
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
        /// Compared with old ids and rewritten during migration; duplicate columns within a set are
        /// removed by this value.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("type")]
        public int Type { get; set; }
    }
}
