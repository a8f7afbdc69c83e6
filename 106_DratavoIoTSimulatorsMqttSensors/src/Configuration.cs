namespace Dratavo.IoT.Simulators.Mqtt.Sensors
{
    using System;
    using System.Configuration;
    using CommandLine;
    using Common;
    using log4net;
    using Dratavo.IoT.Common;
    using Dratavo.IoT.Common.Legacy.Encryption;

    /// <summary>
    /// Simulator configuration
    /// </summary>
    public class Configuration : BaseConfiguration
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maximum number of devices to be created
        /// </summary>
        [Option('n', "number_of_devices", HelpText = "Number of devices to create on a startup")]
        public int NumberOfDevices { get; set; } = 10;

        /// <summary>
        /// Frequency of sotware errors alerts to be sent
        /// </summary>
        [Option('u', "alerts_period", HelpText = "Software error alerts period")]
        public int AlertsPeriod { get; set; } = 60;

        /// <summary>
        /// Server IP address
        /// </summary>
        [Option('s', "server", HelpText = "MQTT server address. Default is localhost")]
        public string Addr { get; set; }

        /// <summary>
        /// Path of root certificate
        /// </summary>
        [Option('q', "cacert", HelpText = "Path of root certificate for secure communication")]
        public string CaCertificatePath { get; set; }

        /// <summary>
        /// Password of certificate
        /// </summary>
        [Option('r', "cacertpassword", HelpText = "Password of certificate to import CA certificate")]
        public string CaCertPassword { get; set; }

        /// <summary>
        /// Path of user's certificate
        /// </summary>
        [Option('c', "cert", HelpText = "Path of certificate for secure communication")]
        public string CertificatePath { get; set; }

        /// <summary>
        /// Password of certificate
        /// </summary>
        [Option('w', "certpassword", HelpText = "Password of certificate to import client certificate")]
        public string CertPassword { get; set; }

        /// <summary>
        /// Whether certificates of the MQTT server are validated strictly
        /// </summary>
        [Option('v', "strict_validation", HelpText = "Be strict when validating certificates for MQTT server")]
        public bool StrictValidation { get; set; } = true;

        /// <summary>
        /// Server port
        /// </summary>
        [Option('p', "port", HelpText = "MQTT server port")]
        public int Port { get; set; }

        /// <summary>
        /// Type of device to simulate
        /// </summary>
        [Option('d', "device_type", HelpText = "Sensor API device type")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Load devices uses the same state from device configuration file
        /// </summary>
        [Option('a', "use_existing_device_state_on_start", HelpText = "When loading devices use persisted states")]
        public bool StartWithPersistedDeviceState { get; set; }

        /// <summary>
        /// username to access mqtt server
        /// </summary>
        [Option('x', "login", HelpText = "mqtt server connection login")]
        public string ApiKey { get; set; }

        /// <summary>
        /// password to access mqtt server
        /// </summary>
        [Option('y', "passw", HelpText = "mqtt server connection password")]
        public string ApiSecret { get; set; }

        /// <summary>
        /// Whether loaded devices are stored
        /// </summary>
        [Option('z', "store_devices", HelpText = "Store loaded devices")]
        public bool StoreDevices { get; set; }

        /// <summary>
        /// connect instance Id
        /// </summary>
        [Option('t', "tenant_id", HelpText = "Connect tenant Id")]
        public string InstanceId { get; set; }

        /// <summary>
        /// Start of IP address range
        /// </summary>
        [Option('i', "ip_address_range_start", HelpText = "Start of IP address range")]
        public string IpAddressRangeStart { get; set; }

        /// <summary>
        /// Prefix for FQDN
        /// </summary>
        [Option('b', "fqdn_prefix", HelpText = "Prefix for FQDN")]
        public string FqdnPrefix { get; set; }

        /// <summary>
        /// Suffix for FQDN
        /// </summary>
        [Option('k', "fqdn_suffix", HelpText = "Suffix for FQDN")]
        public string FqdnSuffix { get; set; }

        /// <summary>
        /// Minimum value for FQDN
        /// </summary>
        [Option('j', "fqdn_range_min", HelpText = "Minimum value for FQDN")]
        public int FqdnRangeMin { get; set; }

        /// <summary>
        /// Maximum value for FQDN
        /// </summary>
        [Option('m', "fqdn_range_max", HelpText = "Maximum value for FQDN")]
        public int FqdnRangeMax { get; set; }

        /// <summary>
        /// Multiplier for parallel processing
        /// </summary>
        public int ParallelMultiplier;

        /// <summary>
        /// Secured encryption key
        /// </summary>
        internal string EncryptionKeySecured { get; set; }

        /// <summary>
        /// To control retry feature values.
        /// </summary>
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();

        /// <summary>
        /// The constructor reads the application settings and then applies command line arguments.
        /// <param name="args">a command line of the type "mqttsimmqttsens.exe --server 192.168.2.5"</param>
        /// </summary>
        public Configuration(string[] args)
        {
            // Settings from the config file are loaded first and the command line is parsed
            // afterwards, so an option given on the command line replaces the value read from the
            // file.
            ReadAppSettingsConfig();
            // The parser fills the Option properties of this instance directly and returns false
            // when the arguments cannot be parsed.
            if (!Parser.Default.ParseArguments(args, this))
            {
                Log.Error("Failed to parse command line arguments");
                // Invalid arguments end the service instead of letting it start.
                ProgramUtilities.ForcefullyKillService();
            }
        }

        /// <summary>
        /// Read the configuration from the application configuration file.
        /// </summary>
        public override void ReadAppSettingsConfig()
        {
            // AppSettings.Get returns null for a missing key, so any absent string setting leaves
            // its property null.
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

            // This must follow the read of encryptionKeySecured above, because that value is the
            // key passed in. EncryptionKeySecured has no command-line option, so the value from
            // the file is always the one used here.
            var legacyRsaProcessKeyContainerName = RSAProcessKeyContainerName.DRATAVO_Connect_Mqtt_SensorsSim_Config;
            AESDataProtectorLegacy.SetProcessLevelEntropyFromEncryptionKey(EncryptionKeySecured, legacyRsaProcessKeyContainerName);

            // The integer and boolean helpers assign only when they report a value. Otherwise the
            // property keeps its initializer, so NumberOfDevices stays 10, AlertsPeriod stays 60
            // and StrictValidation stays true.
            if (ConfigurationUtilities.GetIntegerConfiguration("port", out var port))
            {
                Port = port;

            }
            if (ConfigurationUtilities.GetIntegerConfiguration("alerts_period", out var alertsPeriod))
            {
                AlertsPeriod = alertsPeriod;
            }

            if (ConfigurationUtilities.GetIntegerConfiguration("number_of_devices", out var numberOfDevices))
            {
                NumberOfDevices = numberOfDevices;
            }
            if (ConfigurationUtilities.GetBooleanConfiguration("use_existing_device_state_on_start", out var startWithPersistedDeviceState))
            {
                StartWithPersistedDeviceState = startWithPersistedDeviceState;
            }
            if (ConfigurationUtilities.GetBooleanConfiguration("strict_validation", out var strictValidation))
            {
                StrictValidation = strictValidation;
            }
            if (ConfigurationUtilities.GetBooleanConfiguration("store_devices", out var storeDevices))
            {
                StoreDevices = storeDevices;
            }
            // The out variable has the same name as the property, so this. is needed to assign the
            // property rather than the local.
            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_min", out var FqdnRangeMin))
            {
                this.FqdnRangeMin = FqdnRangeMin;
            }
            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_max", out var FqdnRangeMax))
            {
                this.FqdnRangeMax = FqdnRangeMax;
            }
            InstanceId = ConfigurationManager.AppSettings.Get("tenant_id");

            // ParallelMultiplier is a plain field with no Option attribute, so only the config
            // file can set it. When the key is absent it stays 0.
            if (ConfigurationUtilities.GetIntegerConfiguration("parallel_multiplier", out var parallelMultiplier))
            {
                ParallelMultiplier = parallelMultiplier;
            }
            // These keys change the RetryConfig instance created by the property initializer. Any
            // key left out keeps that object's own default.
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
