/*
 * Builds the printer simulator's runtime settings in three layers: property initializers supply
 * defaults, ReadAppSettingsConfig then overwrites them from app.config, and the CommandLine parser
 * finally overwrites whatever options appear in the arguments. The constructor fixes this order,
 * so a value given on the command line wins over app.config. For example, NumberOfDevices starts
 * at 10, becomes 25 if app.config has number_of_devices=25, and ends at 40 when "-n 40" is passed.
 * The retry settings, ParallelMultiplier and EncryptionKeySecured carry no Option attribute and so
 * come from app.config alone.
 */
using CommandLine;
using log4net;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Legacy.Encryption;
using Dratavo.IoT.Simulators.Common;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class Configuration : BaseConfiguration
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection on the current method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Runs after the property initializers, so app.config and then the command line both
        /// override those defaults.
        /// </summary>
        public Configuration(string[] args)
        {
            // Load configuration from app.config
            ReadAppSettingsConfig();

            // Load configuration from command line, overriding settings in the app.config
            if (!Parser.Default.ParseArguments(args, this))
            {
                // Only the argument count is logged, not the argument text; after logging, control
                // passes to ForcefullyKillService.
                var argumentCount = args.Length;
                Log.Error($"Failed to parse {argumentCount} command line arguments");
                ProgramUtilities.ForcefullyKillService();
            }
        }

        [Option('n', "number_of_devices", HelpText = "Number of devices to create on a startup")]
        public int NumberOfDevices { get; set; } = 10;

        [Option('s', "server", HelpText = "MQTT server address. Default is localhost")]
        public string Addr { get; set; }

        [Option('q', "cacert", HelpText = "Path of root certificate for secure communication")]
        public string CaCertificatePath { get; set; }

        [Option('r', "cacertpassword", HelpText = "Password of certificate to import CA certificate")]
        public string CaCertPassword { get; set; }

        [Option('c', "cert", HelpText = "Path of certificate for secure communication")]
        public string CertificatePath { get; set; }

        [Option('w', "certpassword", HelpText = "Password of certificate to import client certificate")]
        public string CertPassword { get; set; }

        [Option('p', "port", HelpText = "MQTT server port")]
        public int Port { get; set; }

        [Option('e', "software_error_alerts_enabled", HelpText = "Software error alerts enabled")]
        public bool AlertsEnabled { get; set; } = true;

        [Option('u', "software_error_alerts_period", HelpText = "Software error alerts period in sec")]
        public int AlertsPeriod { get; set; } = 60;

        [Option('d', "device_type", HelpText = "Printer API device type")]
        public string DeviceType { get; set; }

        [Option('a', "use_existing_device_state_on_start", HelpText = "When loading devices use persisted states")]
        public bool StartWithPersistedDeviceState { get; set; }

        [Option('x', "login", HelpText = "mqtt server connection login")]
        public string ApiKey { get; set; }

        [Option('y', "passw", HelpText = "mqtt server connection password")]
        public string ApiSecret { get; set; }

        [Option('v', "strict_validation", HelpText = "Be strict when validating certificates for MQTT server")]
        public bool StrictValidation { get; set; } = true;

        [Option('z', "store_devices", HelpText = "Store loaded devices")]
        public bool StoreDevices { get; set; }

        [Option('t', "tenant_id", HelpText = "Connect tenant Id")]
        public string InstanceId { get; set; }

        /// <summary>
        /// Has no Option attribute, so its fields are set only from the retry_* keys in app.config;
        /// otherwise the RetryConfig's own defaults remain.
        /// </summary>
        public RetryConfig MqttBrokerConnectionRetry { get; set; } = new RetryConfig();

        [Option('f', "file_count", HelpText ="Number of files created per folder")]
        public int FileCount { get; set; }

        /// <summary>
        /// Has only a long name, used as --gc, and its app.config key is useGCMonitor rather than
        /// gc.
        /// </summary>
        [Option("gc", HelpText = "Enable Garbage Collection Monitoring")]
        internal bool UseGCMonitor { get; set; }

        [Option('i', "ip_address_range_start", HelpText ="Start of IP address range")]
        public string IpAddressRangeStart { get; set; }

        [Option('b', "fqdn_prefix", HelpText = "Prefix for FQDN")]
        public string FqdnPrefix { get; set; }

        [Option('k', "fqdn_suffix", HelpText = "Suffix for FQDN")]
        public string FqdnSuffix { get; set; }

        [Option('j', "fqdn_range_min", HelpText = "Minimum value for FQDN")]
        public int FqdnRangeMin { get; set; }

        [Option('m', "fqdn_range_max", HelpText = "Maximum value for FQDN")]
        public int FqdnRangeMax { get; set; }

        /// <summary>
        /// Read from app.config only and passed straight to the legacy encryption entropy setup.
        /// </summary>
        internal string EncryptionKeySecured { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA1804:RemoveUnusedLocals", MessageId = "value")]
        public override void ReadAppSettingsConfig()
        {
            EncryptionKeySecured = ConfigurationManager.AppSettings.Get("encryptionKeySecured");
            // Runs before any other setting is read, using the key just loaded and the simulator's
            // entropy-exchange container name.
            AESDataProtectorLegacy.SetProcessLevelEntropyFromEncryptionKey(EncryptionKeySecured, RSAProcessKeyContainerName.SimulatorEntropyExchange);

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

            // Shared out variable for every integer lookup; its value is copied to a property only
            // in the branch where the lookup returned true.
            int intValue;
            if (ConfigurationUtilities.GetIntegerConfiguration("port", out intValue))
                Port = intValue;

            // value is declared inline here and reused by every later boolean lookup.
            if (ConfigurationUtilities.GetBooleanConfiguration("software_error_alerts_enabled", out var value))
                AlertsEnabled = value;

            if (ConfigurationUtilities.GetIntegerConfiguration("software_error_alerts_period", out intValue))
                AlertsPeriod = intValue;

            if (ConfigurationUtilities.GetIntegerConfiguration("number_of_devices", out intValue))
                NumberOfDevices = intValue;

            if (ConfigurationUtilities.GetBooleanConfiguration("use_existing_device_state_on_start", out value))
                StartWithPersistedDeviceState = value;
            if (ConfigurationUtilities.GetBooleanConfiguration("strict_validation", out value))
                StrictValidation = value;
            if (ConfigurationUtilities.GetBooleanConfiguration("store_devices", out value))
                StoreDevices = value;

            InstanceId = ConfigurationManager.AppSettings.Get("tenant_id");

            if (ConfigurationUtilities.GetIntegerConfiguration("file_count", out intValue))
                FileCount = intValue;

            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_min", out intValue))
                FqdnRangeMin = intValue;

            if (ConfigurationUtilities.GetIntegerConfiguration("fqdn_range_max", out intValue))
                FqdnRangeMax = intValue;

            if (ConfigurationUtilities.GetBooleanConfiguration("useGCMonitor", out value))
                UseGCMonitor = value;

            if (ConfigurationUtilities.GetIntegerConfiguration("parallel_multiplier", out intValue))
                ParallelMultiplier = intValue;

            // These three keys fill the existing RetryConfig in place rather than replacing the
            // object, so keys not present keep its defaults.
            if (ConfigurationUtilities.GetIntegerConfiguration("retry_maxAttempts", out intValue))
                MqttBrokerConnectionRetry.MaxAttempts = intValue;

            if (ConfigurationUtilities.GetIntegerConfiguration("retry_initialRetryDelay", out intValue))
                MqttBrokerConnectionRetry.InitialRetryDelay = intValue;

            if (ConfigurationUtilities.GetIntegerConfiguration("retry_retryExponentialBase", out intValue))
                MqttBrokerConnectionRetry.RetryExponentialBase = intValue;
        }

        /// <summary>
        /// Plain public field without an Option attribute, so only app.config's parallel_multiplier
        /// sets it; otherwise it stays 0.
        /// </summary>
        public int ParallelMultiplier;
    }
}
