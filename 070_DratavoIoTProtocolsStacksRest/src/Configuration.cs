/*
 * Builds the REST stack's settings from two sources in a fixed order: app settings are read first,
 * then command-line arguments are parsed into the same properties. Certificate passwords come only
 * from encrypted app settings and are decrypted while loading, and a value that fails to decrypt
 * stops construction with an exception. The component id comes from a store and is also passed to
 * the logging appender.
 */
using System;
using System.Configuration;
using System.Reflection;
using CommandLine;
using log4net;
using Owin;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.LoggingService.Client;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class Configuration : BaseConfiguration
    {
        #region Constructor

        public Configuration(string[] args)
        {
            // App settings must load before parsing so that options given on the command line are
            // written afterwards and take precedence over the configured values.
            ReadAppSettingsConfig();

            // A failed parse is only logged with the raw arguments joined by commas, and
            // construction continues with whatever values are already set.
            if (!Parser.Default.ParseArguments(args, this))
            {
                var arguments = string.Join(",", args);
                Log.Error("Parsed command line arguments: " + arguments);
            }
        }

        #endregion

        #region Public Properties

        [Option('s', "pa_connectTo_ms_ip", HelpText = "IoT server address. Default is localhost")]
        internal string Addr { get; set; }

        [Option('r', "cacert", HelpText = "Path of root certificate for secure communication")]
        internal string CaCertificatePath { get; set; }

        [Option('c', "cert", HelpText = "Path of certificate for secure communication")]
        internal string CertificatePath { get; set; }

        /// <summary>
        /// This and the next property have no Option attribute, so they are set only from app
        /// settings and never from the command line.
        /// </summary>
        internal string CertificatePassword { get; set; }

        internal string CertificatePasswordCa { get; set; }

        [Option('p', "pa_connectTo_ms_port", HelpText = "IoT server port. Default is 4649")]
        internal int Port { get; set; }

        [Option('t', "pa_type", HelpText = "PA Type")]
        internal string PaType { get; set; }

        [Option('u', "componentId", HelpText = "Unique Id for this component.")]
        internal string ComponentId { get; set; }

        [Option('w', "whr_url", HelpText = "Webhook receiver address.")]
        internal string WhrAddr { get; set; }
        #endregion

        #region public Methods

        public override void ReadAppSettingsConfig()
        {
            var store = new ComponentIdStore();
            ComponentId = store.GetComponentId();
            LoggingServiceAppender.SetComponentId(ComponentId);

            CertificatePath = ConfigurationManager.AppSettings.Get("cert");
            
            CaCertificatePath = ConfigurationManager.AppSettings.Get("cacert");

            CertificatePassword = GetAndDecrypt("certPasswordSecured");

            CertificatePasswordCa = GetAndDecrypt("caCertPasswordSecured");

            Addr = ConfigurationManager.AppSettings.Get("pa_connectTo_ms_ip");

            PaType = ConfigurationManager.AppSettings.Get("pa_type");

            // When this call returns false, Port keeps its current value instead of being
            // overwritten.
            if (ConfigurationUtilities.GetIntegerConfiguration("pa_connectTo_ms_port", out int port))
            {
                Port = port;
            }

            WhrAddr = ConfigurationManager.AppSettings.Get("whr_url");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the plaintext of an encrypted app setting, or an empty string when the key is
        /// missing or empty; a present value that cannot be decrypted is logged and raised as an
        /// Exception.
        /// </summary>
        private string GetAndDecrypt(string key)
        {
            var value = ConfigurationManager.AppSettings.Get(key);
            // Avoiding alert for password not found while not configured(certPassword, certPasswordCa) while not using certificate for connecting
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty; 
            }
            if (!Encryption.TryDecrypt(value, out value))
            {
                var message = "Could not read and decrypt certificate password (key name '" + key + "')";
                Log.Error(message);
                throw new Exception(message);
            }
            return value;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// A single logger, named after the declaring type, is shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
