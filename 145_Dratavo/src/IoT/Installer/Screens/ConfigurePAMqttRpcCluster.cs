/*
 * Specializes the shared protocol-adapter cluster screen for the MQTT RPC service, supplying its
 * service key and an RPC-specific clusterization customization. Instance lazily builds one form on
 * its first read and starts that form's adapter list load. Unlike the MQTT screen, this one only
 * parses and returns the compatibility result and writes no config overrides. The base class alone
 * then decides from that result whether to store the adapter id and advance.
 */
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class ConfigurePAMqttRpcCluster : ConfigurePAMqttClusterBase
    {
        /// <summary>
        /// Null until Instance is first read; afterwards the same form is reused.
        /// </summary>
        static ConfigurePAMqttClusterBase instance;
        /// <summary>
        /// Reached by the base class through ClusterizationCustomization, and used here to parse
        /// the check result.
        /// </summary>
        static MqttRpcClusterizationCustomization clusterizationCustomization = new MqttRpcClusterizationCustomization();


        private ConfigurePAMqttRpcCluster()
        {
            InitializeComponent();
            FirstTimeInitialize();
        }

        protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.MQTT_RPC;
        protected override IComponentClusterizationCustomization ClusterizationCustomization => clusterizationCustomization;

        /// <summary>
        /// The first read constructs the form and starts the adapter list request; later reads just
        /// return it.
        /// </summary>
        internal static ConfigurePAMqttClusterBase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigurePAMqttRpcCluster();
                    RefreshInstance(instance);
                }
                return instance;
            }

        }

        /// <summary>
        /// The parsed result goes straight back, and its IsValid and ErrorInfo drive the base
        /// class's success or error path.
        /// </summary>
        protected override ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
        {
            return clusterizationCustomization.Deserialize(compatibilityResult.Result);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
