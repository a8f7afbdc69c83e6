using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// Both limits are in gigabytes; nothing here enforces that the warning limit stays below the
    /// maximum.
    /// </summary>
    public class DatabaseCollectionConfig
    {
        /// <summary>
        /// Gets or sets the warning limit in Gb.
        /// </summary>
        [JsonProperty("warningLimitInGb")]
        public double WarningLimitInGb { get; set; }

        /// <summary>
        /// Gets or sets the maximum size in Gb.
        /// </summary>
        [JsonProperty("maxSizeInGb")]
        public double MaxSizeInGb { get; set; }
    }
}
