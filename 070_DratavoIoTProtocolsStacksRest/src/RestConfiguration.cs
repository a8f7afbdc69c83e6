/*
 * Configuration model extending BaseConfiguration, with each property bound from the key given by
 * ConfigurationKeyName. It holds the Whr address and certificate, the token refresh and HTTP
 * timeout values, ARP and thread-pool options, and nested sections for bulk actions, file
 * download, the PIC periodic job and firmware update. Several properties carry DataAnnotations
 * Required. The plain certificate password is not taken from its own key;
 * RestConfigurationInitializer derives it.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Stacks.Base;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class RestConfiguration : BaseConfiguration, IRestMainEngineParameters
    {
        [ConfigurationKeyName("whr_url")]
        [Required]
        public string WhrAddr { get; set; } = "https://+:5551/";

        [ConfigurationKeyName("whrCert")]
        [Required]
        public string WhrCertificatePath { get; set; }

        [ConfigurationKeyName("whrCertPasswordSecured")]
        [Required]
        public string WhrCertificatePasswordSecured { get; set; }

        /// <summary>
        /// Has no ConfigurationKeyName, so the binder looks for the property name itself.
        /// RestConfigurationInitializer then overwrites it with the decrypted
        /// WhrCertificatePasswordSecured.
        /// </summary>
        public string WhrCertificatePassword { get; set; }

        [ConfigurationKeyName("numberOfConcurrentConnections")]
        [Required]
        public int? NumberOfConcurrentConnections { get; set; }

        [ConfigurationKeyName("token_refresh_window_seconds")]
        [Required]
        public int TokenRefreshWindowSeconds { get; set; } = 30;

        [ConfigurationKeyName("httpClientTimeoutSeconds")]
        [Required]
        public int HttpClientTimeoutSeconds { get; set; } = 300;

        [ConfigurationKeyName("usePInvokeForArp")]
        [Required]
        public bool UsePInvokeForArp { get; set; } = true;

        [ConfigurationKeyName("bulkActionSettings")]
        public RestBulkActionSettings BulkActionSettings { get; set; } = new();
        
        [ConfigurationKeyName("fileDownloadFromDevice")]
        public FileDownloadFromDeviceSettings FileDownloadFromDeviceSettings { get; set; } = new();
        
        [ConfigurationKeyName("picPeriodicJob")]
        public PicPeriodicJobSettings PicPeriodicJob { get; set; }
        
        [ConfigurationKeyName("minThreadPoolMultiplier")]
        public int MinThreadPoolMultiplier { get; set; } = 5;
        
        [ConfigurationKeyName("maxThreadPoolMultiplier")]
        public int MaxThreadPoolMultiplier { get; set; } = 10;

        [ConfigurationKeyName("searchHikvisionTimeoutSeconds")]
        public int SearchHikvisionTimeoutSeconds { get; set; } = 5;
        
        [ConfigurationKeyName("firmwareUpdateSettings")]
        public FirmwareUpdateSettings FirmwareUpdateSettings { get; set; } = new();
    }
}
