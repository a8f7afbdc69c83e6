using Microsoft.Extensions.Configuration;

namespace Dratavo.Connect.Simulators.Common
{
    /// <summary>
    /// Represents the configuration options used for file download operations in the simulator.
    /// </summary>
    /// <remarks>This class defines options for file download behavior, including whether to save downloaded files to disk, HTTP client timeout settings, simulated delay for downloads, and simulation of download failures. These options can be used to control or emulate various downloading scenarios in automated or test environments.</remarks>
    public class DownloadFileOptions
    {
        #region FileDownloadTest

        /// <summary>
        /// Gets or sets a value indicating whether the file should be written to disk during the file download action.
        /// </summary>
        [ConfigurationKeyName("writeToDiskForFileDownloadAction")]
        public bool WriteToDisk { get; set; }

        /// <summary>
        /// Gets or sets the timeout, in seconds, used when downloading a file.
        /// </summary>
        [ConfigurationKeyName("fileDownloadHttpClientTimeoutSeconds")]
        public int TimeoutHttpClientSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the file should be deleted from the directory after being written to disk.
        /// </summary>
        [ConfigurationKeyName("deleteFileAfterWritingToDisk")]
        public bool DeleteFileAfterWritingToDisk { get; set; } = true;

        /// <summary>
        /// Gets or sets the delay, in milliseconds, to wait before downloading the file.
        /// </summary>
        /// <remarks>Set this property to introduce a pause before initiating a file download. This can be
        /// useful for simulating network latency or controlling the timing of download requests. A value of 0 specifies
        /// that no delay should be applied.</remarks>
        [ConfigurationKeyName("fileDownloadDelayMillis")]
        public int FileDownloadDelayMillis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to simulate a failure during the file download process.
        /// </summary>
        [ConfigurationKeyName("simulateFileDownloadFailure")]
        public bool SimulateFileDownloadFailure { get; set; }

        #endregion FileDownloadTest
    }
}
