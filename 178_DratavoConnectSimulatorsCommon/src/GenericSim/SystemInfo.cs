namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents system information and status details for printer monitoring and configuration.
    /// </summary>
    public class SystemInfo
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the system uptime since last restart.
        /// </summary>
        [JsonPropertyName("Uptime")]
        public string uptime { get; set; } = "0";

        /// <summary>
        /// Gets or sets the current CPU usage percentage.
        /// </summary>
        [JsonPropertyName("CPUUsage")]
        public string cpuUsage { get; set; } = "0%";

        /// <summary>
        /// Gets or sets the kernel version of the operating system.
        /// </summary>
        [JsonPropertyName("KernelVersion")]
        public string kernelVersion { get; set; } = "1.0";

        /// <summary>
        /// Gets or sets the hardware version of the printer.
        /// </summary>
        [JsonPropertyName("HardwareVersion")]
        public string hardwareVersion { get; set; } = "1";

        /// <summary>
        /// Gets or sets the product name identifier.
        /// </summary>
        [JsonPropertyName("ProductName")]
        public string productName { get; set; } = "TestName";

        /// <summary>
        /// Gets or sets the printer configuration number.
        /// </summary>
        [JsonPropertyName("PrinterConfigurationNumber")]
        public string printerConfigurationNumber { get; set; } = "123";

        /// <summary>
        /// Gets or sets the physical location of the printer.
        /// </summary>
        [JsonPropertyName("SystemLocation")]
        public string systemLocation { get; set; } = "Warehouse A";

        /// <summary>
        /// Gets or sets the system contact information.
        /// </summary>
        [JsonPropertyName("SystemContact")]
        public string systemContact { get; set; } = "Test@company.com";

        /// <summary>
        /// Gets or sets the printer operation counters and statistics.
        /// </summary>
        [JsonPropertyName("Counters")]
        public Counters counters { get; set; } = new Counters();

        #endregion
    }
}
