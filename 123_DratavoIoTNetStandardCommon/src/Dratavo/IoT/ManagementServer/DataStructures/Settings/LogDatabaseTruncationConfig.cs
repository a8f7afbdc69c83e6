/*
 * Settings for trimming a log database. They cover an on/off switch, an age limit given as a value
 * plus a unit, a size limit in gigabytes, and whether removed data is archived to a folder. They
 * also say whether, and after what age, archives themselves are deleted.
 */
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Settings;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public class LogDatabaseTruncationConfig : ICommonDbTruncationConfig, IDbTruncationConfig
    {
        /// <summary>
        /// These JSON key strings decide how stored settings are read and written, so changing one
        /// orphans existing saved values; renaming the C# property alone does not.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
        [JsonProperty("timeValue")]
        public int TimeValue { get; set; }
        [JsonProperty("timeUnit")]
        public TimeUnit TimeUnit { get; set; }
        [JsonProperty("sizeInGb")]
        public double SizeInGb { get; set; }
        [JsonProperty("archive")]
        public bool Archive { get; set; }
        [JsonProperty("deleteArchives")]
        public bool DeleteArchives { get; set; }
        [JsonProperty("deleteArchivesTimeValue")]
        public int DeleteArchivesTimeValue { get; set; }
        [JsonProperty("deleteArchivesTimeUnit")]
        public TimeUnit DeleteArchivesTimeUnit { get; set; }
        [JsonProperty("archiveFolder")]
        public string ArchiveFolder { get; set; }
    }
}
