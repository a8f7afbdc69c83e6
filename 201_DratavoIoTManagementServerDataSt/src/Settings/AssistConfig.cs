using Newtonsoft.Json;
using System.IO;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    /// <summary>
    /// Assist configuration model
    /// </summary>
    public class AssistConfig
    {
        /// <summary>
        /// Gets or sets the Assist configuration URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [JsonProperty("url")]
        public string Url
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the flag indicating whether assist service is enabled or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("enabled")]
        public bool Enabled
        {
            get;
            set;
        }

        [JsonProperty("userName")]
        public string UserName
        {
            get;
            set;
        }
        [JsonProperty("password")]
        public string Password
        {
            get;
            set;
        }

        [JsonProperty("clientId")]
        public string ClientId
        {
            get;
            set;
        }

        [JsonProperty("clientSecret")]
        public string ClientSecret
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the certificate file path. The path is returned only if the file exists.
        /// </summary>
        /// <value>
        /// The certificate path.
        /// </value>
        [JsonProperty("certificateFilePath")]
        public string CertificateFilePath
        {
            get
            {
                // Checked on every read: an empty, whitespace or missing file yields null, so
                // serializing this object drops any path whose file is not on disk at that moment.
                return !string.IsNullOrWhiteSpace(CertificatePath) && File.Exists(CertificatePath) ? CertificatePath : null;
            }
            set
            {
                // The raw value is kept even when the file does not exist yet. The getter exposes
                // it only once the file is present.
                CertificatePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the certificate path.
        /// </summary>
        /// <value>
        /// The certificate path.
        /// </value>
        private string CertificatePath
        {
            get;
            set;
        }

        /// <summary>
        /// Get certificate file name from full file path
        /// </summary>
        /// <returns> File Name</returns>
        public string GetCertificateFileName()
        {
            // Goes through the checked getter, so a missing file gives null rather than a name.
            return Path.GetFileName(CertificateFilePath);
        }
    }
}
