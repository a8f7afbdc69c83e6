namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents the request body containing all printer settings
    /// </summary>
    public sealed record SettingsRequestBody
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets initial printer darkness level
        /// </summary>
        [JsonPropertyName("Darkness")]
        public double? darkness { get; set; }

        /// <summary>
        /// Gets or sets printer speed in inches per second
        /// </summary>
        [JsonPropertyName("PrintSpeed")]
        public double? printSpeed { get; set; }

        /// <summary>
        /// Gets or sets label length in inches
        /// </summary>
        [JsonPropertyName("LabelLength")]
        public double? labelLength { get; set; }

        /// <summary>
        /// Gets or sets label width in inches
        /// </summary>
        [JsonPropertyName("LabelWidth")]
        public double? labelWidth { get; set; }

        /// <summary>
        /// Gets or sets sensor configuration for label detection
        /// </summary>
        [JsonPropertyName("SensorMark")]
        public SettingsSensorMark? sensorMark { get; set; }

        /// <summary>
        /// Gets or sets feed speed measured in inches per second used when a feed is commanded, but no labels are defied in the label setup.
        /// </summary>
        [JsonPropertyName("FeedSpeed")]
        public double? feedSpeed { get; set; }

        /// <summary>
        /// Gets or sets power timeout before automatic shutdown in minutes
        /// </summary>
        [JsonPropertyName("PowerOffTimeout")]
        public double? powerOffTimeout { get; set; }

        /// <summary>
        /// Gets or sets maximum temperature in Celsius before thermal protection shutdown
        /// </summary>
        [JsonPropertyName("ShutDownTemperatureMax")]
        public double? shutDownTemperatureMax { get; set; }

        /// <summary>
        /// Gets or sets minimum temperature in Celsius before thermal protection shutdown
        /// </summary>
        [JsonPropertyName("ShutDownTemperatureMin")]
        public double? shutDownTemperatureMin { get; set; }

        /// <summary>
        /// Gets or sets print head resolution in dots per inch
        /// </summary>
        [JsonPropertyName("HeadResolution")]
        public double? headResolution { get; set; }

        /// <summary>
        /// Gets or sets whether user-defined label customization is enabled
        /// </summary>
        [JsonPropertyName("EnableUserLabel")]
        public bool? enableUserLabel { get; set; }

        /// <summary>
        /// Gets or sets whether liner peel mode is active
        /// </summary>
        [JsonPropertyName("UsePeeler")]
        public bool? usePeeler { get; set; }

        /// <summary>
        /// Gets or sets whether print ribbon is detected and active
        /// </summary>
        [JsonPropertyName("RibbonActive")]
        public bool? ribbonActive { get; set; }

        /// <summary>
        /// Gets or sets whether RFID tag reading and writing is enabled
        /// </summary>
        [JsonPropertyName("RfidEnabled")]
        public bool? rfidEnabled { get; set; }

        /// <summary>
        /// Gets or sets communication timeout in milliseconds
        /// </summary>
        [JsonPropertyName("Timeout")]
        public int? Timeout { get; set; }

        #endregion
    }
}
