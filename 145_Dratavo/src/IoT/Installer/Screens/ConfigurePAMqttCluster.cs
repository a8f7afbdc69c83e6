/*
 * Specializes the shared protocol-adapter cluster screen for the MQTT service by supplying its
 * service key and an MQTT clusterization customization, and by interpreting the compatibility
 * check's string result. One lazily created form is handed out through Instance, and its first
 * read builds the form, styles it and starts loading the adapter list in the background. After a
 * successful check it also records whether the tenant-id prefix is used. It writes that into the
 * MQTT service's config overrides before the base class stores the chosen adapter and moves to the
 * next screen.
 */
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class ConfigurePAMqttCluster : ConfigurePAMqttClusterBase
    {
        /// <summary>
        /// Stays null until Instance is first read, after which every read returns this same form.
        /// </summary>
        static ConfigurePAMqttClusterBase instance;
        /// <summary>
        /// Shared by all uses of this class; the base class reaches it through
        /// ClusterizationCustomization when loading adapters, and it is used here to parse check
        /// results.
        /// </summary>
        static MqttClusterizationCustomization clusterizationCustomization = new MqttClusterizationCustomization();


        /// <summary>
        /// Private, so screens are obtained through Instance; the base constructor has already
        /// created the shared controls, so FirstTimeInitialize can style them.
        /// </summary>
        private ConfigurePAMqttCluster()
        {
            InitializeComponent();
            FirstTimeInitialize();
        }

        protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.MQTT;
        protected override IComponentClusterizationCustomization ClusterizationCustomization => clusterizationCustomization;

        internal static ConfigurePAMqttClusterBase Instance
        {
            get
            {
                // Only the first read creates the form and triggers the adapter list request;
                // later reads skip the refresh, so the list reloads only through the Reload
                // button.
                if (instance == null)
                {
                    instance = new ConfigurePAMqttCluster();
                    RefreshInstance(instance);
                }
                return instance;
            }

        }

        /// <summary>
        /// Called by the base class on the UI thread after the check; only when the operation
        /// succeeded and the parsed result is valid does it set useConnectTenantId.
        /// </summary>
        protected override ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
        {
            var processedResult = clusterizationCustomization.Deserialize(compatibilityResult.Result);

            if (compatibilityResult.IsSuccess && processedResult.IsValid)
            {
                // For example, a valid result with UseTenantIdPrefix true stores the string
                // "true"; a failed or invalid check leaves any earlier value in place.
                InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["useConnectTenantId"] =
                    processedResult.UseTenantIdPrefix ? "true" : "false";
            }

            // Returned even when invalid, so the base class can show its ErrorInfo.
            return processedResult;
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
