using CommandLine;
using Dratavo.IoT.Common;
using log4net;
using System.Reflection;
using System.Configuration;


namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    internal class Configuration : BaseConfiguration
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Option('s', "server", HelpText = "IoT server address. Default is localhost", DefaultValue = "localhost")]
        public string Addr { get; set; }

        [Option('r', "rootCertificate", HelpText = "Path of root certificate for secure communication", DefaultValue = @"..\..\..\Certificates\cacert.pem")]
        public string CaCertificatePath { get; set; }

        [Option('c', "certificate", HelpText = "Path of certificate for secure communication", DefaultValue = @"..\..\..\Certificates\lwm2m_pa.pfx")]
        public string CertificatePath { get; set; }

        [Option('p', HelpText = "IoT server port. Default is 4649", DefaultValue = 4649)]
        public int Port { get; set; }

        [Option("useDTLS", HelpText = "Use DTLS PSK for secure communication with agent", DefaultValue = true)]
        public bool UseDtls { get; set; }


        [Option('u', "componentId", HelpText = "Unique Id for this component.")]
        internal string ComponentId { get; set; }

        public Configuration(string[] args)
        {
            ReadAppSettingsConfig();
            if(!Parser.Default.ParseArguments(args, this))
            {
                var argsStr = string.Join(",", args);

                Log.Error("Parsed command line arguments: " + argsStr);
            }
        }

        public override void ReadAppSettingsConfig()
        {
            ComponentId = ConfigurationManager.AppSettings.Get("unique_component_id");
        }
    }
}
