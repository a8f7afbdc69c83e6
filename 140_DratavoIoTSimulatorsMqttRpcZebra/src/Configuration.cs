using System.Configuration;
using System.Reflection;
using log4net;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Legacy;
using Dratavo.IoT.Common.Legacy.Encryption;
using Dratavo.IoT.Simulators.Common;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra
{
    public class Configuration :BaseConfiguration
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int NumberOfZD510 { get; set; } = 10;

        public int NumberOfZQ610 { get; set; } = 10;

        public bool AlertsEnabled { get; set; } = true;

        public int AlertsPeriod { get; set; } = 60;

        public bool StrictValidation { get; set; } = true;

        /// <summary>
        /// A field rather than a property, so it stays 0 unless parallel_multiplier is supplied.
        /// </summary>
        public int ParallelMultiplier;

        /// <summary>
        /// Created before the constructor body runs, so the retry keys below can override single
        /// members and leave the other RetryConfig defaults in place.
        /// </summary>
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();

        public Configuration()
        {
            // Runs after the property initializers, so a setting missing from appSettings keeps
            // the default shown on its property.
            ReadAppSettingsConfig(); 
        }
        
        public string CaCertificatePath { get; set; }

        public string CaCertPassword { get; set; }

        public string CertificatePath { get; set; }

        public string CertPassword { get; set; }

        public string Addr { get; set; } = "localhost";

        public int Port { get; set; }

        public string DeviceType { get; set; }

        public bool StartWithPersistedDeviceState { get; set; }

        public string ApiKey { get; set; }

        public string ApiSecret { get; set; }

        public bool StoreDevices { get; set; }

        public string InstanceId { get; set; }

        public byte Qos { get; set; }

        public string IpAddressRangeStart { get; set; }

        public bool DynamicIp { get; set; }

        public string FqdnPrefix { get; set; }

        public string FqdnSuffix { get; set; }

        public int FqdnRangeMin { get; set; }

        public int FqdnRangeMax { get; set; }

        internal string EncryptionKeySecured { get; set; }

        public override void ReadAppSettingsConfig()
        {
            // String settings are assigned as read, so a missing key leaves the property null,
            // replacing any initializer default.
            CaCertificatePath = ConfigurationManager.AppSettings.Get("cacert");
            CaCertPassword = ConfigurationManager.AppSettings.Get("cacert_password");

            CertificatePath = ConfigurationManager.AppSettings.Get("cert");
            CertPassword = ConfigurationManager.AppSettings.Get("cert_password");

            Addr = ConfigurationManager.AppSettings.Get("server");
            DeviceType = ConfigurationManager.AppSettings.Get("device_type");
            ApiKey = ConfigurationManager.AppSettings.Get("login");
            ApiSecret = ConfigurationManager.AppSettings.Get("passw");
            DeviceType = ConfigurationManager.AppSettings.Get("device_type");
            IpAddressRangeStart = ConfigurationManager.AppSettings.Get("ip_address_range_start");
            FqdnPrefix = ConfigurationManager.AppSettings.Get("fqdn_prefix");
            FqdnSuffix = ConfigurationManager.AppSettings.Get("fqdn_suffix");
            EncryptionKeySecured = ConfigurationManager.AppSettings.Get("encryptionKeySecured");
            // Must stay after EncryptionKeySecured is read, because the process-level entropy is
            // derived from that value.
            AESDataProtectorLegacy.SetProcessLevelEntropyFromEncryptionKey(EncryptionKeySecured, RSAProcessKeyContainerName.CoreAccounts);
            // Each numeric or boolean setting is applied only when the helper reports success.
            // Otherwise the current value is kept: 0 for Port, or 10 devices and 60 for the alert
            // period.
            if (ConfigurationUtilities.GetIntegerConfiguration("port", out var port))
            {
                Port = port;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("alerts_enabled", out var boolValue))
            {
                AlertsEnabled = boolValue;
            }

            if (ConfigurationUtilities.GetIntegerConfiguration("alerts_period", out var alertsPeriod))
            {
                AlertsPeriod = alertsPeriod;
            }

            // number_of_zd_devices sets the ZD510 count. A missing key keeps 10.
            if (ConfigurationUtilities.GetIntegerConfiguration("number_of_zd_devices", out var numberOfZEBRADevices))
            {
                NumberOfZD510 = numberOfZEBRADevices;
            }

            // number_of_zq_devices sets the ZQ610 count. A missing key keeps 10.
            if (ConfigurationUtilities.GetIntegerConfiguration("number_of_zq_devices", out var numberOfZEBRADevicesSamsung))
            {
                NumberOfZQ610 = numberOfZEBRADevicesSamsung;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("use_existing_device_state_on_start", out var useExixtingDeviceStateOnStart))
            {
                StartWithPersistedDeviceState = useExixtingDeviceStateOnStart;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("store_devices", out var storeDevices))
            {
                StoreDevices = storeDevices;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("strict_validation", out var strictValidation))
            {
                StrictValidation = strictValidation;
            }

            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_min", out var fqdnRangeMin))
            {
                FqdnRangeMin = fqdnRangeMin;
            }

            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_max", out var fqdnRangeMax))
            {
                FqdnRangeMax = fqdnRangeMax;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("dynamic_ip", out var dynamicIp))
            {
                DynamicIp = dynamicIp;
            }

            // The tenant_id key feeds InstanceId.
            InstanceId = ConfigurationManager.AppSettings.Get("tenant_id");

            
            if (ConfigurationUtilities.GetIntegerConfiguration("parallel_multiplier", out var parallelMultipliers))
            {
                ParallelMultiplier = parallelMultipliers;
            }
            
            // Each retry key is independent, so a partial set changes only the members that are
            // given.
            if (ConfigurationUtilities.GetIntegerConfiguration("retry_maxAttempts", out var maxAttempts))
            {
                MqttBrokerConnectionRetry.MaxAttempts = maxAttempts;
            }
            
            if (ConfigurationUtilities.GetIntegerConfiguration("retry_initialRetryDelay", out var initialRetryDelay))
            {
                MqttBrokerConnectionRetry.InitialRetryDelay = initialRetryDelay;
            }
            
            if (ConfigurationUtilities.GetIntegerConfiguration("retry_retryExponentialBase", out var retryExponentialBase))
            {
                MqttBrokerConnectionRetry.RetryExponentialBase = retryExponentialBase;
            }
        }
    }
}
