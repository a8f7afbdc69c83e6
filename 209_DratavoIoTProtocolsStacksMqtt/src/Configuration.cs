/*
 * Gathers the MQTT protocol stack's startup settings. The constructor first fills the properties
 * from the component id store and the application settings. It then lets the command-line parser
 * write the options it receives onto the same object. The certificate passwords come only from the
 * application settings, where they are stored encrypted and are decrypted through GetAndDecrypt. A
 * failed argument parse is only logged, so construction still completes with whatever values were
 * already set.
 */
using System;
using System.Reflection;
using CommandLine;
using log4net;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.LoggingService.Client;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    class Configuration : BaseConfiguration
    {
        #region Configuration

        [Option('s', "pa_connectTo_ms_ip", HelpText = "IoT server address. Default is localhost")]
        internal String Addr { get; set; }

        [Option('r', "cacert", HelpText = "Path of root certificate for secure communication")]
        internal String CaCertificatePath { get; set; }

        [Option('c', "cert", HelpText = "Path of certificate for secure communication")]
        internal String CertificatePath { get; set; }

        /// <summary>
        /// No command-line option maps to this property, so its value comes only from the encrypted
        /// certPasswordSecured setting, or is empty when that setting is absent.
        /// </summary>
        internal String CertificatePassword { get; set; }

        internal String CertificatePasswordCa { get; set; }

        [Option('p', "pa_connectTo_ms_port", HelpText = "IoT server port. Default is 4649")]
        internal int Port { get; set; }

        [Option('t', "pa_type", HelpText = "PA Type")]
        internal String PaType { get; set; }

        [Option('u', "componentId", HelpText = "Unique Id for this component.")]
        internal String ComponentId { get; set; }
        
        [Option("useConnectTenantId", HelpText = "Use Connect Tenant Id in topics schema.")]
        internal Boolean UseConnectInstanceId { get; set; }
        #endregion
        public Configuration(String[] args)
        {
            // The settings are read before parsing, so options given on the command line are
            // applied afterwards, over the stored values.
            this.ReadAppSettingsConfig();

            if (!Parser.Default.ParseArguments(args, this))
            {
                var allArgs = String.Join(",", args);
                Log.Error($"Parsed command line arguments: {allArgs}");
            }
        }
        public override void ReadAppSettingsConfig()
        {
            var componentIdStore = new ComponentIdStore();
            
            this.ComponentId = componentIdStore.GetComponentId();
            // The logging appender gets the stored id here, before any command-line arguments are
            // parsed.
            LoggingServiceAppender.SetComponentId(ComponentId);

            this.CertificatePath = System.Configuration.ConfigurationManager.AppSettings.Get("cert");
			this.CaCertificatePath = System.Configuration.ConfigurationManager.AppSettings.Get("cacert");
			this.CertificatePassword = this.GetAndDecrypt("certPasswordSecured");
			this.CertificatePasswordCa = this.GetAndDecrypt("caCertPasswordSecured");
            this.Addr = System.Configuration.ConfigurationManager.AppSettings.Get("pa_connectTo_ms_ip");
            this.PaType = System.Configuration.ConfigurationManager.AppSettings.Get("pa_type");

            // Port and UseConnectInstanceId are assigned only when the helper reports success;
            // otherwise they keep their prior values, which are 0 and false on a new object.
            if (ConfigurationUtilities.GetIntegerConfiguration("pa_connectTo_ms_port", out var port))
            {
	            this.Port = port;
            }

            if (ConfigurationUtilities.GetBooleanConfiguration("useConnectTenantId", out var useConnectInstanceId))
            {
	            this.UseConnectInstanceId = useConnectInstanceId;
            }
        }

		/// <summary>
		/// Returns an empty string when the key is missing or empty, so an unconfigured password is
		/// not an error. A present value that cannot be decrypted is logged and thrown as an
		/// Exception that names the key.
		/// </summary>
		private string GetAndDecrypt(string key)
		{
			var secPasswordEncrypted = System.Configuration.ConfigurationManager.AppSettings.Get(key);
			if (string.IsNullOrEmpty(secPasswordEncrypted))
				return string.Empty;

			string decryptedPassword;
			if (!Encryption.TryDecrypt(secPasswordEncrypted, out decryptedPassword))
			{
				var errorMessage = $"Could not read and decrypt certificate password (key name '{key}')";
				Log.Error(errorMessage);
				throw new Exception(errorMessage);
			}
			return decryptedPassword;
		}

		static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
