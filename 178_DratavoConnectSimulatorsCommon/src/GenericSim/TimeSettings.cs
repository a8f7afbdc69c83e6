namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents time and date configuration settings with timezone and DST support.
    /// </summary>
    public class TimeSettings
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the timezone setting for the printer's system clock.
        /// </summary>
        [JsonPropertyName("TimeZone")]
        public string timeZone { get; set; } = "UTC+4";

        /// <summary>
        /// Gets or sets a value indicating whether daylight saving time adjustment is enabled.
        /// </summary>
        [JsonPropertyName("DSTAdjust")]
        public bool dstAdjust { get; set; } = true;

        /// <summary>
        /// Gets or sets the current system time setting.
        /// </summary>
        [JsonPropertyName("SystemTime")]
        public string systemTime { get; set; } = "12:30 PM";

        /// <summary>
        /// Gets or sets the AM/PM indicator for the system time.
        /// </summary>
        [JsonPropertyName("AMPM")]
        public string ampm { get; set; } = "PM";

        /// <summary>
        /// Gets or sets the current system date setting.
        /// </summary>
        [JsonPropertyName("SystemDate")]
        public string systemDate { get; set; } = "2025-02-21";

        #endregion
    }
}
